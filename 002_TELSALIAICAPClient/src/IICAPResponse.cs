using System.Collections;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace TELSALIA.ICAP.Client {
    /// <summary>
    /// Result of one ICAP exchange, exposing both the ICAP layer and the embedded HTTP response.
    /// </summary>
    public interface IICAPResponse {
        /// <summary>
        /// Gets whether the scanned content is deemed a 'violation'. 
        /// This is determined based on the settings provided to the scan method.
        /// </summary>
        bool IsViolation { get; }

        /// <summary>
        /// Gets the ICAP Response Line (first line in the ICAP response).
        /// </summary>
        string ICAPResponseLine { get; }

        /// <summary>
        /// Gets the ICAP Response Headers (second..n lines in the ICAP response).
        /// </summary>
        IDictionary ICAPResponseHeaders { get; }

        /// <summary>
        /// Gets the HTTP Response header written by the 3rd-party application.
        /// </summary>
        Stream ResponseHTTPHeadersStream { get; }

        /// <summary>
        /// Gets the output in the ICAP response, if the 3rd-party application produces 
        /// such output (for example, returning the sanitized body).
        /// </summary>
        Stream ResponseBodyStream { get; }

        /// <summary>
        /// Gets the ISTag header from the ICAP response.
        /// </summary>
        string ISTag { get; }

        /// <summary>
        /// Gets the HTTP Response Headers returned by the 3rd party application (as a raw string).
        /// </summary>
        string ResponseHeaders { get; }

        /// <summary>
        /// Gets an implementation-dependent dictionary of any additional response headers captured from 
        /// the 3-rd party application.
        /// </summary>
        IDictionary AdditionalCapturedHeaders { get; }

        /// <summary>
        /// Gets the output in the ICAP response, if the 3rd-party application produces 
        /// such output (for example, returning the sanitized body).
        /// </summary>
        IStream ResponseBody { get; set; }
    }
}
