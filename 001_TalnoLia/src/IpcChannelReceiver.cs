/*
 * Listens on a named pipe on a background task and accepts one client connection at a time. For
 * each connection it reads bytes until the client closes its end, decodes them as UTF-8 and passes
 * the text to the message callback. Start launches the loop once. Dispose cancels the shared token
 * source, waits briefly for the loop to finish, then disposes the source. A failure on one
 * connection goes to the error callback, and the loop then builds a fresh server stream for the
 * next client.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Named-pipe server endpoint. Accepts messages from a client
/// and forwards the raw text to <c>onMessage</c>.
/// </summary>
public sealed class IpcChannelReceiver : IDisposable
{
    private readonly string _pipeName;
    private readonly Action<string> _onMessage;
    private readonly Action<Exception> _onError;
    /// <summary>
    /// Shared by the listener loop and Dispose; cancelling it interrupts whichever connection wait
    /// or read is in progress.
    /// </summary>
    private readonly CancellationTokenSource _cts;
    private Task _listenerTask;
    private bool _disposed;

    public IpcChannelReceiver(string pipeName, Action<string> onMessage, Action<Exception> onError)
    {
        if (string.IsNullOrWhiteSpace(pipeName)) throw new ArgumentException("Pipe name is empty.", nameof(pipeName));
        if (onMessage is null) throw new ArgumentNullException(nameof(onMessage));
        if (onError is null) throw new ArgumentNullException(nameof(onError));

        _pipeName = pipeName;
        _onMessage = onMessage;
        _onError = onError;
        _cts = new CancellationTokenSource();
    }

    /// <summary>Starts the background listener. Throws if it was already started.</summary>
    public void Start()
    {
        if (_disposed) throw new ObjectDisposedException(GetType().FullName);
        if (_listenerTask != null) throw new InvalidOperationException("Receiver is already started.");

        // Task.Run keeps the loop off the caller's thread, so Start returns as soon as the task is
        // queued.
        _listenerTask = Task.Run(() => ListenLoopAsync(_cts.Token));
    }

    private async Task ListenLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            NamedPipeServerStream server = null;
            try
            {
                // Only one client at a time.
                server = new NamedPipeServerStream(
                    _pipeName,
                    PipeDirection.In,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous);

                await server.WaitForConnectionAsync(token).ConfigureAwait(false);

                // Reading runs until the client closes its side, so each connection carries
                // exactly one message.
                string payload = await ReadAllAsync(server, token).ConfigureAwait(false);
                // An empty message lands in the general catch below, is reported through _onError,
                // and the loop carries on.
                if (payload.Length == 0)
                {
                    throw new InvalidOperationException("Received an empty message.");
                }

                _onMessage(payload);
            }
            catch (OperationCanceledException)
            {
                // Only cancellation requested through this token ends the loop quietly; any other
                // OperationCanceledException propagates out of the task.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                throw;
            }
            catch (Exception ex)
            {
                // Surface the fault to the host instead of crashing the listener thread.
                _onError(ex);
            }
            finally
            {
                // Disposing each iteration frees the single-instance pipe name, so the next server
                // stream can be created on it.
                server?.Dispose();
            }
        }
    }

    private static async Task<string> ReadAllAsync(Stream stream, CancellationToken token)
    {
        var buffer = new byte[4096];
        using (var ms = new MemoryStream())
        {
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
            {
                ms.Write(buffer, 0, read);
            }
            // Decoding happens only after all chunks are collected, so a multi-byte character
            // split across two 4096-byte reads still decodes intact.
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        _cts.Cancel();

        if (_listenerTask != null)
        {
            try
            {
                // The wait is capped at two seconds; Dispose then disposes the token source either
                // way.
                _listenerTask.Wait(TimeSpan.FromSeconds(2));
            }
            catch (AggregateException agg)
            {
                // OperationCanceledException is swallowed here; any other inner exception is
                // rethrown from Dispose.
                agg.Handle(e => e is OperationCanceledException);
            }
        }

        _cts.Dispose();
    }
}
