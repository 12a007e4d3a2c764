/*
 * Declares the read-write options passed to each scan, REQMOD and RESPMOD overload that takes
 * settings, and stored or fetched per profile name through the client.
 */
namespace TELSALIA.ICAP.Client {
    public interface IICAPSettings {
        string Server { get; set; }
        int Port { get; set; }
        string Method { get; set; }
        string Path { get; set; }
        string Query { get; set; }
        long MaximumScanSizeInBytes { get; set; }
        bool Allow204 { get; set; }
        bool Preview { get; set; }
        int PreviewSizeInBytes { get; set; }
        bool UsePost { get; set; }
        bool ReadEntireResponse { get; set; }
        bool LookForResultInResponseBody { get; set; }
        bool LookForResultInResponseCode { get; set; }
        bool LookForResultInResponseText { get; set; }
        string BlockedMessageText { get; set; }
        /// <summary>
        /// Both violation indicators are uint, so a caller cannot set a negative value.
        /// </summary>
        uint ResponseCodeIndicatingViolation { get; set; }
        uint ResponseTextIndicatingViolation { get; set; }
        string[] AdditionalResponseHeadersToCapture { get; set; }
        bool AuthenticateClient { get; set; }
        string AuthenticationClientHeader { get; set; }
        string AuthenticationUsername { get; set; }
        string AuthenticationPassword { get; set; }
        bool EncodeAuthentication { get; set; }
        string TempProcessingFolder { get; set; }
        bool ChunkedEncoding { get; set; }
        /// <summary>
        /// The connection timeout is a signed int while the socket read timeout is uint, so only
        /// the latter rules out negative values at compile time.
        /// </summary>
        int ConnectionTimeoutInMs { get; set; }
        uint SocketReadTimeoutInMs { get; set; }
        bool PrematureResponseFix { get; set; }
    }
}
