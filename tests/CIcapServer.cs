/*
 * Starts a c-icap process that listens on a loopback port, using a config file it writes into a
 * new temporary folder. It then polls that port until it accepts a TCP connection, so callers can
 * use Port as soon as the constructor returns. Dispose kills the process and removes the folder,
 * ignoring the failures it catches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Debian's c-icap with its echo service, started on a free 127.0.0.1 port with a config
    /// written to a temporary folder, and killed on Dispose.
    /// </summary>
    public sealed class CIcapServer : IDisposable
    {
        private readonly Process _process;
        private readonly string _folder;

        public int Port { get; }

        public CIcapServer()
        {
            Port = FreePort();
            _folder = Path.Combine(Path.GetTempPath(), "cicap-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            string conf = Path.Combine(_folder, "c-icap.conf");
            File.WriteAllText(conf, string.Join("\n",
                "Port 127.0.0.1:" + Port,
                "PidFile " + Path.Combine(_folder, "c-icap.pid"),
                "CommandsSocket " + Path.Combine(_folder, "c-icap.ctl"),
                "TmpDir " + _folder,
                "ServerLog " + Path.Combine(_folder, "server.log"),
                "AccessLog " + Path.Combine(_folder, "access.log"),
                "StartServers 1",
                "Service echo srv_echo.so", ""));
            _process = Process.Start(new ProcessStartInfo("c-icap", "-N -f " + conf) { UseShellExecute = false });
            // Retries every 100 ms. After 15 seconds the exception filter stops matching, so the
            // SocketException escapes the constructor.
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (true)
            {
                try
                {
                    // The connection is only a readiness probe: it is closed at once and the
                    // constructor returns.
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 makes the OS choose an unused port, which is read back before the
            // listener is released.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when there is no running process; catching it
            // still lets the folder be deleted.
            try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
