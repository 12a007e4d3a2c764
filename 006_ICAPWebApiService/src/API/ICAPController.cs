/*
 * Exposes an HTTP API that sends a local file to an ICAP server for scanning and replies with one
 * semicolon-delimited string. Each POST endpoint builds settings from the request body through
 * MergeSettings, gets a client from the shared factory, calls Reqmod, and copies the violation
 * flag, response line and headers into an ICAPResponse, whose MakeResponseString formats the
 * reply. Verify gives the client the file path, while Reqmod opens the file itself and passes a
 * stream. An exception thrown by the client is reported as a violation.
 */
namespace ICAPWebApiService.API
{
    using TELSALIA.ICAP.Client;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web.Http;

    [RoutePrefix("icap/v1")]
    public class ICAPController : ApiController
    {
        /// <summary>
        /// Supplies both the client and the settings object used by each endpoint and by
        /// MergeSettings.
        /// </summary>
        Factory icapFactory = new Factory();

        [Route("getall")]
        public IEnumerable<string> GetAllItems()
        {
            // Returns fixed values and makes no ICAP call.
            return new string[] { "value1", "value2" };
        }

        // POST icap/v1/verify
        [Route("verify")]
        public string Verify(ICAPRequest pRequest)
        {
            string filePath = pRequest.FilePath;
            IICAPSettings settings = MergeSettings(pRequest);
            IICAPClient iClient = icapFactory.CreateClient();
            ICAPResponse iResponse = new ICAPResponse();

            try
            {
                IICAPResponse iICAPResponse = iClient.Reqmod(filePath, settings);
                // Violation stays "False" from the constructor unless the client reports one, and
                // it is stored as the text of the bool, so the reply carries "True" or "False".
                if (iICAPResponse.IsViolation)
                {
                    iResponse.Violation = true.ToString();
                }
                iResponse.Code = iICAPResponse.ICAPResponseLine;
                // Each header is appended as key:value followed by a pipe, so two headers give
                // "A:1|B:2|" with a trailing pipe; with no headers the field stays null and prints
                // empty.
                foreach (string key in iICAPResponse.ICAPResponseHeaders.Keys) 
                    iResponse.Headers += key + ":" + iICAPResponse.ICAPResponseHeaders[key] + "|";
            }
            catch (Exception exception)
            {
                Console.Write(exception);
                // The reply never reads False after a failure, but here the exception goes only to
                // the console and Errors stays empty.
                iResponse.Violation = true.ToString();
            }
     
            return iResponse.MakeResponseString();
        }

        [Route("reqmod")]
        // POST icap/v1/reqmod
        public string Reqmod(ICAPRequest pRequest)
        {
            string filePath = pRequest.FilePath;
            IICAPSettings settings = MergeSettings(pRequest);
            IICAPClient iClient = icapFactory.CreateClient();
            ICAPResponse iResponse = new ICAPResponse();
            
            // The file is opened before the try, so a missing or unreadable path throws out of the
            // action instead of producing a reply string.
            FileStream filestream = File.OpenRead(filePath);

            try
            {
                IICAPResponse iICAPResponse = iClient.Reqmod(filestream, settings);
                if (iICAPResponse.IsViolation)
                {
                    iResponse.Violation = true.ToString();
                }
                iResponse.Code = iICAPResponse.ICAPResponseLine;
                foreach (string key in iICAPResponse.ICAPResponseHeaders.Keys) 
                    iResponse.Headers += key + ":" + iICAPResponse.ICAPResponseHeaders[key] + "|";
            }
            catch (Exception exception)
            {
                // The full exception text fills the fourth field and may itself contain
                // semicolons, so a reader splitting the reply should take everything after the
                // third separator.
                iResponse.Errors = exception.ToString();
                iResponse.Violation = true.ToString();
            }

            filestream.Close();

            return iResponse.MakeResponseString();
        }

        private IICAPSettings MergeSettings(ICAPRequest pRequest)
        {
            // Only six request fields are copied, so the other ICAPRequest properties, including
            // its ConnectionTimeoutInMs, have no effect; the timeout is always 60000 ms (60
            // seconds).
            IICAPSettings settings = icapFactory.CreateSettings();
            settings.Server = pRequest.Server;
            settings.Port = pRequest.Port;
            settings.Method = pRequest.Method;
            settings.Path = pRequest.Path;
            settings.MaximumScanSizeInBytes = pRequest.MaximumScanSizeInBytes;
            settings.LookForResultInResponseBody = pRequest.LookForResultInResponseBody;
            settings.ConnectionTimeoutInMs = 60000;
            return settings;
        }

        /// <summary>
        /// Bound from the POST body; FilePath must name a file readable by this service process on
        /// its own machine, since the file is read locally and never uploaded.
        /// </summary>
        public class ICAPRequest
        {
            // local icap file path
            public string FilePath {get; set;}

            public string Server { get; set; }
            public int Port { get; set; }
            public string Method { get; set; }
            public string Path { get; set; }
            public string Query { get; set; }
            public int MaximumScanSizeInBytes { get; set; }
            public bool Allow204 { get; set; }
            public bool Preview { get; set; }
            public int PreviewSizeInBytes { get; set; }
            public bool UsePost { get; set; }
            public bool ReadEntireResponse { get; set; }
            public bool LookForResultInResponseBody { get; set; }
            public bool LookForResultInResponseCode { get; set; }
            public bool LookForResultInResponseText { get; set; }
            public string BlockedMessageText { get; set; }
            public int ResponseCodeIndicatingViolation { get; set; }
            public int ResponseTextIndicatingViolation { get; set; }
            public string AdditionalResponseHeadersToCapture { get; set; }
            public bool AuthenticateClient { get; set; }
            public bool EncodeAuthentication { get; set; }
            public string TempProcessingFolder { get; set; }
            public bool ChunkedEncoding { get; set; }
            public int ConnectionTimeoutInMs { get; set; }
            public int SocketReadTimeoutInMs { get; set; }
            public bool PrematureResponseFix { get; set; }
        }

        public class ICAPResponse
        {
            public ICAPResponse()
            {
                // Gives the first field a value even when no violation is set.
                this.Violation = false.ToString();
            }

            public string Violation { get; set; }
            public string Code { get; set; }
            public string Headers { get; set; }
            public string Errors { get; set; }

            //received format is: Violation;Status;Header1:Value1|Header2:Value2;Errors

            public string MakeResponseString()
            {
                // Null fields concatenate as empty text, so a clean reply with no headers and no
                // errors has the shape "False;<response line>;;".
                return Violation + ";" +
                        Code + ";" +
                        Headers + ";" +
                        Errors;
            }
        }
    }
}
