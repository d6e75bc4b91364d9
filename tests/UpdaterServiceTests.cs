using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TeldeVo.Gui.Services;
using Xunit;

namespace Tests
{
    public class UpdaterServiceTests
    {
        [Fact]
        public async Task DownloadInstallerAsync_SavesServedBytesInTempWithUrlExtension()
        {
            byte[] body = { 1, 2, 3, 0, 255, 42 };

            // A free loopback port: bind to 0, read the port, release it for the listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using var listener = new HttpListener();
            // The prefix host must match the URL given to the service exactly, or the listener
            // does not answer it.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task serve = Task.Run(async () =>
            {
                HttpListenerContext ctx = await listener.GetContextAsync();
                await ctx.Response.OutputStream.WriteAsync(body);
                // Closing ends the response so the download can finish.
                ctx.Response.Close();
            });

            string file = await UpdaterService.DownloadInstallerAsync($"http://127.0.0.1:{port}/setup.exe");
            // Awaiting the server makes its exceptions fail the test.
            await serve;
            try
            {
                Assert.NotNull(file);
                // GetTempPath ends with a separator, so one is appended to the directory before
                // comparing.
                Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(file) + Path.DirectorySeparatorChar);
                Assert.Equal(".exe", Path.GetExtension(file));
                Assert.Equal(body, File.ReadAllBytes(file));
            }
            finally
            {
                // Removes the temp file even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
