/*
 * Sends a file to an ICAP server and turns the reply into an IICAPResponse. The public CheckFile,
 * Reqmod and Respmod overloads take a path, byte array or stream plus either settings or a profile
 * name. They reduce these to a Stream and hand it to CheckFileImpl, ReqmodImpl or RespmodImpl, all
 * of which end in ICAPMethodImpl. That method opens one TCP connection per call and writes the
 * ICAP header, then a synthetic HTTP header, then the body in chunks, optionally as a preview
 * first. It then reads the status line and hands off to the 204, 200 or error handler.
 * settings.Method is the shared state that decides how headers are built and how the Encapsulated
 * reply is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
namespace TELSALIA.ICAP.Client.Impl
{
    /// <summary>
    /// COM-visible implementation of IICAPClient; each instance owns its own profile store, so
    /// profiles saved through one client are not seen by another.
    /// </summary>
    [System.Runtime.InteropServices.Guid("E581B4FA-632D-47C5-911A-53B50B716A28")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("GSICAP.ICAPClient")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(TELSALIA.ICAP.Client.IICAPClient))]
    public class ICAPClient : IICAPClient
    {
        /// <summary>
        /// Upper bound in bytes for each outgoing chunk and for the buffer used when reading
        /// adapted headers; a full chunk of 65536 bytes is announced as size 10000 in hex.
        /// </summary>
        private const int maxChunkSize = 65536;
        /// <summary>
        /// Named settings used by the profile overloads; created per client in the constructor
        /// rather than taken from the static getManager instance.
        /// </summary>
        private IProfileManager profileManager;
        public ICAPClient()
        {
            profileManager = new ICAPProfileManager();
        }
        public IICAPResponse CheckFile(string filePath, IICAPSettings settings)
        {
            // The file stream opened here is disposed once the scan returns.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return CheckFileImpl(stream, settings);
        }
        /// <summary>
        /// A new MemoryStream over the array starts at position 0, which ICAPMethodImpl requires.
        /// </summary>
        public IICAPResponse CheckFile(byte[] fileContents, IICAPSettings settings)
        {
            return CheckFileImpl(new MemoryStream(fileContents), settings);
        }
        /// <summary>
        /// The caller keeps ownership of the stream, which must support Position and Length and
        /// start at 0; it is read forward and not disposed here.
        /// </summary>
        public IICAPResponse CheckFile(Stream fileStream, IICAPSettings settings)
        {
            return CheckFileImpl(fileStream, settings);
        }
        [System.Security.SecurityCritical]
        public IICAPResponse Reqmod(string filePath, IICAPSettings settings)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return ReqmodImpl(stream, settings);
        }
        /// <summary>
        /// An unknown profile name yields null from the profile manager, which ReqmodImpl then
        /// rejects with ArgumentNullException after the file has already been opened.
        /// </summary>
        public IICAPResponse Reqmod(string filePath, string profileName)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return ReqmodImpl(stream, profileManager.GetConfigurationProfile(profileName));
        }
        public IICAPResponse Reqmod(byte[] fileContents, string profileName)
        {
            return ReqmodImpl(new MemoryStream(fileContents), profileManager.GetConfigurationProfile(profileName));
        }
        public IICAPResponse Reqmod(Stream fileStream, string profileName)
        {
            return ReqmodImpl(fileStream, profileManager.GetConfigurationProfile(profileName));
        }
        public IICAPResponse Reqmod(byte[] fileContents, IICAPSettings settings)
        {
            return ReqmodImpl(new MemoryStream(fileContents), settings);
        }
        public IICAPResponse Reqmod(Stream fileStream, IICAPSettings settings)
        {
            return ReqmodImpl(fileStream, settings);
        }
        public IICAPResponse Respmod(string filePath, IICAPSettings settings)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return RespmodImpl(stream, settings);
        }
        public IICAPResponse Respmod(byte[] fileContents, IICAPSettings settings)
        {
            return RespmodImpl(new MemoryStream(fileContents), settings);
        }
        public IICAPResponse Respmod(Stream fileStream, IICAPSettings settings)
        {
            return RespmodImpl(fileStream, settings);
        }
        public IICAPResponse Respmod(string filePath, string profileName)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                return RespmodImpl(stream, profileManager.GetConfigurationProfile(profileName));
        }
        public IICAPResponse Respmod(byte[] fileContents, string profileName)
        {
            return RespmodImpl(new MemoryStream(fileContents), profileManager.GetConfigurationProfile(profileName));
        }
        public IICAPResponse Respmod(Stream fileStream, string profileName)
        {
            return RespmodImpl(fileStream, profileManager.GetConfigurationProfile(profileName));
        }
        /// <summary>
        /// A profile stored under an existing name replaces the earlier one, and the settings
        /// object itself is kept, so later edits to it affect later profile calls.
        /// </summary>
        public void SetConfigurationProfile(string profileName, IICAPSettings settings)
        {
            profileManager.SetConfigurationProfile(profileName, settings);
        }
        public IICAPSettings GetConfigurationProfile(string profileName)
        {
            return profileManager.GetConfigurationProfile(profileName);
        }
        /// <summary>
        /// Returns false when no profile had that name.
        /// </summary>
        public bool RemoveConfigurationProfile(string ProfileName)
        {
            return profileManager.RemoveConfigurationProfile(ProfileName);
        }
        /// <summary>
        /// Chooses the HTTP header sent between the ICAP header and the body: a PUT request for
        /// REQMOD, a 200 response for RESPMOD; any other Method throws after the socket is opened
        /// but before anything is written.
        /// </summary>
        static byte[] MakeFakeHTTPHeader(IICAPSettings settings, long fileSize)
        {
            if (settings.Method == "REQMOD")
            {
                return MakeFakeHTTPRequestHeader(fileSize);
            }
            else if (settings.Method == "RESPMOD")
            {
                return MakeFakeHTTPResponseHeader(fileSize);
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }
        /// <summary>
        /// Host and path are fixed literals, so the request line is always PUT
        /// /example.com/test.txt HTTP/1.1; only Content-Length follows the file, e.g. 1000 bytes
        /// gives Content-Length: 1000.
        /// </summary>
        static byte[] MakeFakeHTTPRequestHeader(long fileSize)
        {
            string host = "example.com";
            string path = "test.txt";
            string fakeHTTPHeaderFormat =
                "PUT /{0}/{1} HTTP/1.1\r\n" +
                "Host: {0}\r\n" +
                "Content-Length: {2}\r\n" +
                "\r\n";
            return Encoding.ASCII.GetBytes(string.Format(fakeHTTPHeaderFormat, host, path, fileSize));
        }
        /// <summary>
        /// For a 1000-byte file the result is 82 bytes: 17 for the status line, 41 for
        /// Content-Type, 22 for Content-Length and 2 for the blank line; that count becomes
        /// res-body in the Encapsulated header.
        /// </summary>
        static byte[] MakeFakeHTTPResponseHeader(long fileSize)
        {
            string fakeHTTPHeaderFormat =
                    "HTTP/1.1 200 OK\r\n" +
                    "Content-Type: application/octet-stream;\r\n" +
                    "Content-Length: {0}\r\n" +
                    "\r\n";
            return Encoding.ASCII.GetBytes(string.Format(fakeHTTPHeaderFormat, fileSize));
        }
        /// <summary>
        /// hdrlength is the byte length of the HTTP header, so the header starts at offset 0 and
        /// the body just past it, e.g. Encapsulated: res-hdr=0, res-body=82.
        /// </summary>
        static string MakeEncapsulatedHeader(IICAPSettings settings, int hdrlength)
        {
            if (settings.Method == "REQMOD")
            {
                return "Encapsulated: req-hdr=0, req-body=" + hdrlength;
            }
            else if (settings.Method == "RESPMOD")
            {
                return "Encapsulated: res-hdr=0, res-body=" + hdrlength;
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }
        static byte[] MakeICAPHeader(IICAPSettings settings, int hdrlength)
        {

            string command = settings.Method + " icap://" +
                                                settings.Server + ":" + settings.Port.ToString() +
                                                settings.Path + settings.Query +
                                                " ICAP/1.0\r\n";
            string commandSpecific = "";


            commandSpecific += "Host: " + settings.Server + "\r\n";

            // Allow: 204 lets the server answer 204 without returning the body; ICAPMethodImpl
            // only accepts a 204 when this or Preview is set.
            if (settings.Allow204)
            {
                commandSpecific += "Allow: 204\r\n";
            }
            // The announced size is an upper bound; SendPreviewChunk sends at most this many
            // bytes, fewer when the file is shorter.
            if (settings.Preview)
            {
                commandSpecific += "Preview: " + settings.PreviewSizeInBytes + "\r\n";
            }
            String username;
            // Header name and value come from settings; with EncodeAuthentication the username is
            // Base64 of its ASCII bytes, so non-ASCII characters become question marks before
            // encoding.
            if (settings.AuthenticateClient)
            {
                username = settings.AuthenticationUsername;
                if (settings.EncodeAuthentication)
                {
                    username = Convert.ToBase64String(Encoding.ASCII.GetBytes(username));
                }

                commandSpecific += settings.AuthenticationClientHeader + ": " + username + "\r\n";
            }

            // Encapsulated is added last, followed by the empty line that ends the ICAP header
            // block, so the HTTP header bytes follow directly.
            commandSpecific += MakeEncapsulatedHeader(settings, hdrlength) + "\r\n";
            commandSpecific += "\r\n";

            return Encoding.ASCII.GetBytes(command + commandSpecific);
        }

        /// <summary>
        /// Sets IsViolation for a 200 reply from which body the server returned. For REQMOD, a
        /// req-body means the request came back (false) and a res-body means a response was
        /// returned in its place (true). For RESPMOD only res-body is accepted and gives false. A
        /// reply with neither expected key, e.g. only null-body, throws.
        /// </summary>
        private static bool GetViolationStatusFromEncapsulatedHeader(IICAPSettings settings, IDictionary<string, int> encDict)
        {
            if (settings.Method == "REQMOD")
            {
                if (encDict.ContainsKey("req-body"))
                {
                    return false;
                }
                else if (encDict.ContainsKey("res-body"))
                {
                    return true;
                }
                else
                {
                    throw new InvalidOperationException(
                        "Expected either req-body or res-body in Encapsulated header");
                }
            }
            else if (settings.Method == "RESPMOD")
            {
                if (encDict.ContainsKey("res-body"))
                {
                    return false;
                }
                else
                {
                    throw new InvalidOperationException("Expected res-body in Encapsulated header");
                }
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// Returns the body offset, which equals the number of HTTP header bytes preceding it; keys
        /// are checked in the same order as GetViolationStatusFromEncapsulatedHeader, so both agree
        /// on which body was chosen.
        /// </summary>
        private static int GetAdaptedBodyOffsetFromEncapsulatedHeader(IICAPSettings settings, IDictionary<string, int> encDict)
        {
            int result;
            if (settings.Method == "REQMOD")
            {
                if (encDict.TryGetValue("req-body", out result))
                {
                    return result;
                }
                else if (encDict.TryGetValue("res-body", out result))
                {
                    return result;
                }
                else
                {
                    throw new InvalidOperationException(
                        "Expected either req-body or res-body in Encapsulated header");
                }
            }
            else if (settings.Method == "RESPMOD")
            {
                if (encDict.TryGetValue("res-body", out result))
                {
                    return result;
                }
                else
                {
                    throw new InvalidOperationException("Expected res-body in Encapsulated header");
                }
            }
            else
            {
                throw new InvalidOperationException("Unsupported method: " + settings.Method);
            }
        }

        /// <summary>
        /// A failed connect passes the SocketException on to the caller.
        /// </summary>
        private IStreamPair GetSocketStreamPair(IICAPSettings settings)
        {
            // Connects synchronously; the configured timeout applies only to later reads and
            // writes on the stream, not to Connect itself.
            var tcpClient = new TcpClient();
            tcpClient.Connect(settings.Server, settings.Port);
            NetworkStream ns = tcpClient.GetStream();
            ns.ReadTimeout = settings.ConnectionTimeoutInMs;
            ns.WriteTimeout = settings.ConnectionTimeoutInMs;
            // The pair owns the NetworkStream, and disposing it in ICAPMethodImpl closes the
            // connection once the reply has been read into memory.
            return new NetworkStreamPair(ns);
        }

        /// <summary>
        /// Handles 204: only the header block after the status line is read and the result is not a
        /// violation. The ISTag header must be present with exactly that case, otherwise the lookup
        /// gives null and ToString throws; surrounding double quotes are stripped, so a quoted
        /// W3E4R7 becomes W3E4R7.
        /// </summary>
        private static IICAPResponse HandleICAP204(string responseLine, ReadStream stream)
        {

            var resp = new ICAPResponse();
            resp.ICAPResponseHeaders = ICAPUtils.ParseICAPResponseHeaders(stream) as System.Collections.IDictionary;
            resp.ICAPResponseLine = responseLine;
            resp.IsViolation = false;
            resp.ISTag = (resp.ICAPResponseHeaders["ISTag"].ToString()).Trim(new char[] { '\"' });
            resp.ResponseBodyStream = null;
            return resp;

        }

        /// <summary>
        /// Handles 200: parses the headers, reads the HTTP header bytes preceding the adapted body,
        /// then decodes the chunked body into memory so the connection can close before the caller
        /// reads it.
        /// </summary>
        private static IICAPResponse HandleICAP200(string responseLine, ReadStream stream, IICAPSettings settings)
        {

            var resp = new ICAPResponse();
            resp.ICAPResponseHeaders = ICAPUtils.ParseICAPResponseHeaders(stream) as System.Collections.IDictionary;
            resp.ICAPResponseLine = responseLine;
            resp.ISTag = (resp.ICAPResponseHeaders["ISTag"].ToString()).Trim(new char[] { '\"' });

            if (!resp.ICAPResponseHeaders.Contains("Encapsulated"))
                throw new InvalidOperationException("Could not find Encapsulated header in ICAP response");

            var encDict = ICAPUtils.ParseEncapsulatedHeader(resp.ICAPResponseHeaders["Encapsulated"].ToString());
            resp.IsViolation = GetViolationStatusFromEncapsulatedHeader(settings, encDict);
            // offset is the length of the returned HTTP header, e.g. res-hdr=0, res-body=137 means
            // 137 header bytes before the body.
            var offset = GetAdaptedBodyOffsetFromEncapsulatedHeader(settings, encDict);

            if (offset > 0)
            {
                var remainder = new System.IO.MemoryStream();
                // Each read asks for no more than bytesLeft, so the first byte of the chunked body
                // is not consumed here.
                byte[] buffer = new byte[Math.Min(offset, maxChunkSize)];
                var bytesLeft = offset;
                while (bytesLeft > 0)
                {
                    var nread = stream.Read(buffer, 0, Math.Min(buffer.Length, bytesLeft));
                    // If the connection ends early the loop stops and remainder holds fewer than
                    // offset bytes.
                    if (nread == 0)
                        break;
                    remainder.Write(buffer, 0, nread);
                    bytesLeft -= nread;
                }
                remainder.Seek(0, System.IO.SeekOrigin.Begin);
                // The header bytes are exposed only when a header entry was announced; otherwise
                // they are still read, keeping the stream aligned on the chunked body.
                if (encDict.ContainsKey("req-hdr") || encDict.ContainsKey("res-hdr"))
                {
                    resp.ResponseHTTPHeadersStream = remainder;
                }
            }

            // ReadChunkedBody throws if the body ends with a 0; ieof terminator.
            resp.ResponseBodyStream = new System.IO.MemoryStream();
            ICAPUtils.ReadChunkedBody(stream, new WriteStreamDefault(resp.ResponseBodyStream));
            resp.ResponseBodyStream.Seek(0, System.IO.SeekOrigin.Begin);

            return resp;
        }

        /// <summary>
        /// Any status other than 200 and an accepted 204 lands here and is reported as a violation
        /// with only the headers parsed; any body is left unread when the connection closes.
        /// </summary>
        private static IICAPResponse HandleICAPError(string responseLine, ReadStream stream)
        {
            var resp = new ICAPResponse();
            resp.ICAPResponseHeaders = ICAPUtils.ParseICAPResponseHeaders(stream) as System.Collections.IDictionary;
            resp.ICAPResponseLine = responseLine;
            resp.IsViolation = true;
            resp.ISTag = (resp.ICAPResponseHeaders["ISTag"].ToString()).Trim(new char[] { '\"' });
            resp.ResponseBodyStream = null;
            return resp;
        }

        private IICAPResponse ReqmodImpl(Stream fileStream, IICAPSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings should not be null");

            // Method is written onto the caller's settings object because header building and
            // reply parsing branch on it; the change persists for later calls with the same
            // object.
            settings.Method = "REQMOD";
            return ICAPMethodImpl(fileStream, settings);
        }

        private IICAPResponse RespmodImpl(Stream fileStream, IICAPSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings should not be null");

            // As in ReqmodImpl, Method is overwritten on the caller's settings object.
            settings.Method = "RESPMOD";
            return ICAPMethodImpl(fileStream, settings);
        }

        /// <summary>
        /// Keeps settings.Method as it is: REQMOD for fresh ICAPSettings, or whatever an earlier
        /// Reqmod or Respmod call left on the same object.
        /// </summary>
        private IICAPResponse CheckFileImpl(Stream fileStream, IICAPSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException("settings should not be null");

            return ICAPMethodImpl(fileStream, settings);
        }

        /// <summary>
        /// Runs one full exchange over a new connection: ICAP header, HTTP header, chunked body
        /// with optional preview, then status line and dispatch. Position must be 0 because Length
        /// goes into Content-Length and the whole stream is sent from the start.
        /// </summary>
        private IICAPResponse ICAPMethodImpl(Stream fileStream, IICAPSettings settings) 
        {
            if (fileStream == null)
                throw new ArgumentNullException("fileStream should not be null");

            if (fileStream.Position != 0)
                throw new InvalidOperationException("fileStream position should be 0");

            if (settings == null)
                throw new ArgumentNullException("settings should not be null");

            // Limit the streamed length, if needed
            if (settings.MaximumScanSizeInBytes > 0)
            {
                // The wrapper caps both Length and reads, so Content-Length, the preview and the
                // chunks all see the shortened file, e.g. a 5000-byte file with a 1000-byte limit
                // sends 1000 bytes.
                fileStream = new LimitedLengthStream(fileStream, settings.MaximumScanSizeInBytes);
            }

            // Disposing the pair closes the socket on every exit, including exceptions thrown
            // while parsing the reply.
            using var socketStreamPair = GetSocketStreamPair(settings);

            // The HTTP header is built first because its byte length goes into the Encapsulated
            // header of the ICAP header, which is sent before it.
            var fakeHTTPHeader = MakeFakeHTTPHeader(settings, fileStream.Length);
            var icapHeader = MakeICAPHeader(settings, fakeHTTPHeader.Length);

            // send out headers
            socketStreamPair.WriteStream.Write(icapHeader, 0, icapHeader.Length);
            socketStreamPair.WriteStream.Write(fakeHTTPHeader, 0, fakeHTTPHeader.Length);

            string responseLine;
            // With preview the server answers after the first bytes: 100 Continue asks for the
            // remainder, while any other status (e.g. 204 or 200) is the final answer and is
            // handled below without sending more.
            if (settings.Preview)
            {
                // RFC 3507, section 4.5: if Preview, send up to N bytes
                ICAPUtils.SendPreviewChunk(fileStream, socketStreamPair.WriteStream, settings.PreviewSizeInBytes, maxChunkSize);

                responseLine = ICAPUtils.ReadICAPResponseLine(socketStreamPair.ReadStream);
                if (ICAPUtils.ParseICAPResponseCode(responseLine) == "100")
                {
                    // it should never be the case now, but prepare to the situation
                    // when the client's file size is less than predefined preview size
                    if (fileStream.Length == fileStream.Position)
                        throw new System.InvalidOperationException("Unexpected empty payload for remainder chunk");

                    // RFC 3507, section 5: expect CRLF after status line
                    if (!ICAPUtils.ReadCRLF(socketStreamPair.ReadStream))
                        throw new System.InvalidOperationException("Expected CRLF after status line");

                    // SendStreamChunked sends from the current Position, so only the part after
                    // the preview goes out; a second status line then follows.
                    ICAPUtils.SendStreamChunked(fileStream, socketStreamPair, maxChunkSize);
                    responseLine = ICAPUtils.ReadICAPResponseLine(socketStreamPair.ReadStream);
                }
            }
            else
            {
                // RFC 3507, section 4.4: if no Preview, send chunked file in the simpliest case
                ICAPUtils.SendStreamChunked(fileStream, socketStreamPair, maxChunkSize);
                responseLine = ICAPUtils.ReadICAPResponseLine(socketStreamPair.ReadStream);
            }
            
            // decide what to do based on status line & headers
            string responseCode = ICAPUtils.ParseICAPResponseCode(responseLine);
            // A 204 is only accepted when the request advertised Allow: 204 or used a preview,
            // where the ICAP standard permits it regardless.
            if ((settings.Allow204 == true || settings.Preview == true) &&
                responseCode == "204")
            {
                // RFC 3507, section 4.7
                return HandleICAP204(responseLine, socketStreamPair.ReadStream);
            }
            if (settings.Allow204 == false && settings.Preview == false &&
                responseCode == "204")
            {
                throw new InvalidOperationException("Unexpected 204 response from server");
            }
            else if (responseCode
                        .StartsWith("200"))
            {
                return HandleICAP200(responseLine, socketStreamPair.ReadStream, settings);
            }
            else
            {
                return HandleICAPError(responseLine, socketStreamPair.ReadStream);
            }
        }
    }
}
