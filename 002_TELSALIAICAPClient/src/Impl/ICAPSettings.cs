/*
 * Carries the options for one ICAP request as COM-visible properties, with defaults set in the
 * constructor. ICAPClient reads several of them: server, port, path and query for the request
 * line, and Method to choose REQMOD or RESPMOD framing. It also uses the 204, preview and
 * authentication fields for headers, MaximumScanSizeInBytes to cap the body, and
 * ConnectionTimeoutInMs for socket reads and writes.
 */
namespace TELSALIA.ICAP.Client.Impl
{
    [System.Runtime.InteropServices.Guid("42B345A0-35E0-4AC8-AE8D-C642A24AD93A")]
    [System.Runtime.InteropServices.ProgId("GSICAP.ICAPSettings")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(TELSALIA.ICAP.Client.IICAPSettings))]
    public class ICAPSettings : IICAPSettings
    {
        public string Server { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// ICAPClient accepts only REQMOD and RESPMOD here, and its Reqmod and Respmod calls
        /// overwrite it.
        /// </summary>
        public string Method { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// 0 or a negative value sends the whole stream; a positive value truncates it.
        /// </summary>
        public long MaximumScanSizeInBytes { get; set; }
        public bool Allow204 { get; set; }
        public bool Preview { get; set; }
        /// <summary>
        /// Used only when Preview is true; 0 sends no data chunks, just the terminating chunk.
        /// </summary>
        public int PreviewSizeInBytes { get; set; }
        public bool UsePost { get; set; }
        public bool ReadEntireResponse { get; set; }
        public bool LookForResultInResponseBody { get; set; }
        public bool LookForResultInResponseCode { get; set; }
        public bool LookForResultInResponseText { get; set; }
        public string BlockedMessageText { get; set; }
        public uint ResponseCodeIndicatingViolation { get; set; }
        public uint ResponseTextIndicatingViolation { get; set; }
        public string[] AdditionalResponseHeadersToCapture { get; set; }
        public bool AuthenticateClient { get; set; }
        public string AuthenticationClientHeader { get; set; }
        public string AuthenticationUsername { get; set; }
        public string AuthenticationPassword { get; set; }
        public bool EncodeAuthentication { get; set; }
        public string TempProcessingFolder { get; set; }
        public bool ChunkedEncoding { get; set; }
        public int ConnectionTimeoutInMs { get; set; }
        public uint SocketReadTimeoutInMs { get; set; }
        public bool PrematureResponseFix { get; set; }

        public ICAPSettings()
        {
            Server = "example.com";
            Port = 1344;
            Method = "REQMOD";
            Path = "/";
            Query = "";
            MaximumScanSizeInBytes = 0;

            Allow204 = false;
            Preview = false;
            PreviewSizeInBytes = 0;

            // Authentication is on by default, so each request carries X-Authenticated-User with
            // the Base64 of this username unless AuthenticateClient is cleared.
            AuthenticateClient = true;
            AuthenticationClientHeader = "X-Authenticated-User";
            AuthenticationUsername = "Local://user.name";
            EncodeAuthentication = true;

            // Applied as the read and write timeout of the socket stream, not to connecting.
            ConnectionTimeoutInMs = 5000; // 5 s
        }
    }
}
