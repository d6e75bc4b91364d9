using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

/// <summary>
/// Named-pipe client endpoint. Sends a single message to the server.
/// </summary>
public static class IpcChannelSender
{
    /// <summary>
    /// Sends a UTF-8 message to the server. Blocks until either the server accepts the connection
    /// or <paramref name="timeoutMilliseconds"/> elapses.
    /// </summary>
    /// <returns><c>true</c> if the payload was delivered; <c>false</c> if no server was reachable or the connection timed out.</returns>
    public static bool Send(string pipeName, string message, int timeoutMilliseconds)
    {
        if (string.IsNullOrWhiteSpace(pipeName)) throw new ArgumentException("Pipe name is empty.", nameof(pipeName));
        if (message is null) throw new ArgumentNullException(nameof(message));
        if (timeoutMilliseconds < 0) throw new ArgumentOutOfRangeException(nameof(timeoutMilliseconds));

        using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.None))
        {
            try
            {
                // A timeout of zero tries the connection once and then gives up.
                pipe.Connect(timeoutMilliseconds);

                byte[] bytes = Encoding.UTF8.GetBytes(message);
                pipe.Write(bytes, 0, bytes.Length);
                // Flushing before disposal sends the whole payload, and closing the pipe then ends
                // the receiver's read loop.
                pipe.Flush();
                return true;
            }
            catch (TimeoutException)
            {
                // No server accepted within the timeout, reported as not delivered.
                return false;
            }
            catch (IOException)
            {
                // The pipe broke or was busy, also reported as not delivered rather than thrown.
                return false;
            }
        }
    }
}
