using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TELSALIA.ICAP.Client;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ICAP client (002) as a caller uses it, against c-icap's echo service on 127.0.0.1.
    /// </summary>
    public class ICAPClientTests : IClassFixture<CIcapServer>
    {
        /// <summary>
        /// xUnit makes one fixture for the whole class and passes it to every test instance, so all
        /// tests share its port.
        /// </summary>
        private readonly CIcapServer _server;
        private readonly IFactory _factory = new Factory();
        // Over one 64 KiB chunk, so the body is sent in several chunks while c-icap echoes.
        private readonly byte[] _content = new byte[200 * 1024];

        /// <summary>
        /// xUnit builds a new instance for each test; seed 7 gives every test the same 204800
        /// bytes.
        /// </summary>
        public ICAPClientTests(CIcapServer pServer)
        {
            _server = pServer;
            new Random(7).NextBytes(_content);
        }

        /// <summary>
        /// pPort of 0 means the fixture's port; any other value points the client elsewhere, as the
        /// closed-port and responder tests do.
        /// </summary>
        private IICAPSettings Settings(string pMethod = "REQMOD", int pPort = 0)
        {
            IICAPSettings settings = _factory.CreateSettings();
            settings.Server = "127.0.0.1";
            settings.Port = pPort == 0 ? _server.Port : pPort;
            settings.Path = "/echo";
            settings.Method = pMethod;
            settings.ConnectionTimeoutInMs = 10000;
            return settings;
        }

        /// <summary>
        /// Each call writes a new temporary file that is never deleted afterwards.
        /// </summary>
        private string TempFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _content);
            return path;
        }

        private static void AssertClean(IICAPResponse pResponse, string pBody)
        {
            Assert.False(pResponse.IsViolation);
            Assert.Equal("ICAP/1.0 200 OK", pResponse.ICAPResponseLine);
            // For "Encapsulated: res-hdr=0, res-body=45", Split(' ')[1] is "res-body=45", so pBody
            // "res-body" passes; the trailing "=" keeps "req-hdr" from passing for "req".
            Assert.StartsWith(pBody + "=", pResponse.ICAPResponseHeaders["Encapsulated"].ToString().Split(' ')[1]);
        }

        [Fact]
        public void CheckFile_ScansPathBytesAndStream_WithTheMethodOfTheSettings()
        {
            IICAPClient client = _factory.CreateClient();
            // CheckFile follows the settings' method: REQMOD is echoed with req-body, RESPMOD with
            // res-body.
            AssertClean(client.CheckFile(TempFile(), Settings("REQMOD")), "req-body");
            AssertClean(client.CheckFile(_content, Settings("RESPMOD")), "res-body");
            AssertClean(client.CheckFile(new MemoryStream(_content), Settings("REQMOD")), "req-body");
        }

        [Fact]
        public void Reqmod_WithSettingsAndWithProfile_OnPathBytesAndStream()
        {
            IICAPClient client = _factory.CreateClient();
            client.SetConfigurationProfile("scan", Settings("RESPMOD"));
            // Reqmod answers with req-body even though these settings and the "scan" profile name
            // RESPMOD, so the call's own method wins over the settings'.
            AssertClean(client.Reqmod(TempFile(), Settings("RESPMOD")), "req-body");
            AssertClean(client.Reqmod(_content, Settings()), "req-body");
            AssertClean(client.Reqmod(new MemoryStream(_content), Settings()), "req-body");
            AssertClean(client.Reqmod(TempFile(), "scan"), "req-body");
            AssertClean(client.Reqmod(_content, "scan"), "req-body");
            AssertClean(client.Reqmod(new MemoryStream(_content), "scan"), "req-body");
        }

        [Fact]
        public void Respmod_WithSettingsAndWithProfile_OnPathBytesAndStream()
        {
            IICAPClient client = _factory.CreateClient();
            client.SetConfigurationProfile("scan", Settings("REQMOD"));
            // Respmod likewise overrides the REQMOD in the settings and in the profile.
            AssertClean(client.Respmod(TempFile(), Settings("REQMOD")), "res-body");
            AssertClean(client.Respmod(_content, Settings()), "res-body");
            AssertClean(client.Respmod(new MemoryStream(_content), Settings()), "res-body");
            AssertClean(client.Respmod(TempFile(), "scan"), "res-body");
            AssertClean(client.Respmod(_content, "scan"), "res-body");
            AssertClean(client.Respmod(new MemoryStream(_content), "scan"), "res-body");
        }

        [Fact]
        public void Profile_IsKeptPerClient_AndAnUnknownNameIsRefused()
        {
            IICAPClient client = _factory.CreateClient();
            IICAPSettings settings = Settings();
            client.SetConfigurationProfile("scan", settings);
            Assert.Same(settings, client.GetConfigurationProfile("scan"));
            // A fresh client from the same factory has no "scan" profile, so profiles live in the
            // client, not the factory.
            Assert.Null(_factory.CreateClient().GetConfigurationProfile("scan"));
            // The test expects an unknown profile name to surface as ArgumentNullException, not a
            // lookup error.
            Assert.Throws<ArgumentNullException>(() => client.Reqmod(_content, "missing"));
        }

        [Fact]
        public void Response_CarriesStatusHeadersISTagAndTheEchoedBody()
        {
            IICAPResponse response = _factory.CreateClient().Respmod(_content, Settings());
            Assert.Equal("CI0001-XXXXXXXXX", response.ISTag);
            Assert.Equal("C-ICAP/0.5.10", response.ICAPResponseHeaders["Server"]);
            Assert.StartsWith("HTTP/1.1 200 OK", new StreamReader(response.ResponseHTTPHeadersStream).ReadToEnd());

            // The buffer is 10 bytes longer than the content, so one read can take the whole body
            // and the count shows it stopped at the body's end.
            var body = new byte[_content.Length + 10];
            // Read reports its byte count through a pointer to a 32-bit integer, so four bytes of
            // unmanaged memory are allocated and freed by hand.
            IntPtr read = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
            response.ResponseBody.Read(body, body.Length, read);
            Assert.Equal(_content.Length, System.Runtime.InteropServices.Marshal.ReadInt32(read));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(read);
            // Only the first _content.Length bytes are compared; the 10 spare bytes stay zero.
            Assert.Equal(_content, new ArraySegment<byte>(body, 0, _content.Length));

            // Assigning another response's ResponseBody must change what ResponseBodyStream reads,
            // showing both properties share one body.
            var other = new TELSALIA.ICAP.Client.Impl.ICAPResponse { ResponseBodyStream = new MemoryStream(Encoding.ASCII.GetBytes("replaced")) };
            response.ResponseBody = other.ResponseBody;
            Assert.Equal("replaced", new StreamReader(response.ResponseBodyStream).ReadToEnd());
        }

        [Fact]
        public void MaximumScanSize_TruncatesWhatIsSent()
        {
            IICAPSettings settings = Settings();
            settings.MaximumScanSizeInBytes = 1000;
            IICAPResponse response = _factory.CreateClient().Reqmod(_content, settings);
            // With a 1000-byte limit, only 1000 of the 204800 bytes are sent, so both the echoed
            // body and its HTTP Content-Length are 1000.
            Assert.Equal(1000, response.ResponseBodyStream.Length);
            Assert.Contains("Content-Length: 1000", new StreamReader(response.ResponseHTTPHeadersStream).ReadToEnd());
        }

        [Fact]
        public void Preview_WholeFileOrRemainderAfter100_IsClean()
        {
            // c-icap's echo answers a preview with 204 or with 100 Continue, as it sees fit.
            IICAPSettings settings = Settings();
            settings.Preview = true;
            settings.PreviewSizeInBytes = 1024;
            // 100 bytes fit inside the 1024-byte preview, while 204800 bytes need the remainder
            // after a 100 Continue.
            foreach (byte[] content in new[] { new byte[100], _content })
            {
                IICAPResponse response = _factory.CreateClient().Reqmod(content, settings);
                Assert.False(response.IsViolation);
                Assert.Contains(response.ICAPResponseLine, new[] { "ICAP/1.0 204 Unmodified", "ICAP/1.0 200 OK" });
                // A 204 carries no body, so the stream may be null; otherwise the full content
                // must come back.
                Assert.True(response.ResponseBodyStream == null || response.ResponseBodyStream.Length == content.Length);
            }
        }

        [Fact]
        public void UnsupportedMethod_IsRefused()
        {
            Assert.Throws<InvalidOperationException>(() => _factory.CreateClient().CheckFile(_content, Settings("OPTIONS")));
        }

        [Fact]
        public void AScanOfAPath_LeavesTheFileFree_AndAServerThatIsNotListening_IsReportedAsSuch()
        {
            string path = TempFile();
            _factory.CreateClient().CheckFile(path, Settings());
            // FileShare.None fails if the client still holds the file open after the scan.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }

            // Listening on port 0 gets a free port; stopping the listener leaves that port closed,
            // so the connect is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Throws<SocketException>(() => _factory.CreateClient().CheckFile(_content, Settings(pPort: closedPort)));
        }

        [Fact]
        public void ReplyWithAnHttpResponseToReqmod_IsAViolation_AndTheConnectionIsClosed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The responder runs on the thread pool before the call, because the client blocks
            // until the reply arrives.
            Task<bool> responder = Task.Run(() => RespondBlocked(listener));
            IICAPResponse response = _factory.CreateClient().Reqmod(_content, Settings(pPort: ((IPEndPoint)listener.LocalEndpoint).Port));
            Assert.True(response.IsViolation);
            Assert.Equal("ICAP/1.0 200 OK", response.ICAPResponseLine);
            Assert.Equal("blocked", new StreamReader(response.ResponseBodyStream).ReadToEnd());
            Assert.True(responder.Wait(10000)); // xunit1031: the responder is done by now
            Assert.True(responder.Result);
            listener.Stop();
        }

        /// <summary>
        /// A minimal ICAP responder that reads the whole request up to the zero chunk and answers
        /// with an HTTP 403 in place of the request, as a scanner that blocks content does. True
        /// when the client then closes the connection.
        /// </summary>
        private static bool RespondBlocked(TcpListener pListener)
        {
            using (TcpClient client = pListener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                var seen = new StringBuilder();
                var buffer = new byte[65536];
                // The request ends with the zero-length chunk; the loop reads until it sees that
                // terminator.
                while (!seen.ToString().EndsWith("\r\n0\r\n\r\n"))
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    // A read of 0 means the client closed before finishing its request.
                    if (n == 0) return false;
                    // ISO-8859-1 turns each byte into one character, so binary body bytes cannot
                    // hide or fake the terminator.
                    seen.Append(Encoding.GetEncoding("ISO-8859-1").GetString(buffer, 0, n));
                }
                string http = "HTTP/1.1 403 Forbidden\r\nContent-Length: 7\r\n\r\n";
                // The HTTP header block is 45 characters, so res-body=45 points the client just
                // past it at the 7-byte chunk "blocked".
                string reply = "ICAP/1.0 200 OK\r\nISTag: \"T1\"\r\nEncapsulated: res-hdr=0, res-body=" + http.Length + "\r\n\r\n"
                    + http + "7\r\nblocked\r\n0\r\n\r\n";
                byte[] bytes = Encoding.ASCII.GetBytes(reply);
                stream.Write(bytes, 0, bytes.Length);
                // If the client keeps the connection open, this read times out with an exception
                // instead of returning 0.
                stream.ReadTimeout = 5000;
                return stream.Read(buffer, 0, 1) == 0;
            }
        }
    }
}
