/*
 * Holds the result of one ICAP exchange as filled in by ICAPClient's 204, 200 and error handlers,
 * with COM-visible accessors. Those handlers set the violation flag, status line, ISTag, header
 * dictionary and streams; ResponseHeaders and AdditionalCapturedHeaders are plain storage.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
namespace TELSALIA.ICAP.Client.Impl
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("GSICAP.ICAPResponse")]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(TELSALIA.ICAP.Client.IICAPResponse))]
    public class ICAPResponse : IICAPResponse
    {
        public bool IsViolation { get; set; }
        public string ICAPResponseLine { get; set; }
        public string ResponseHeaders { get; set; }
        public string ISTag { get; set; }
        public IDictionary AdditionalCapturedHeaders { get; set; }
        /// <summary>
        /// COM view of ResponseBodyStream. Setting it copies the COM stream, from its current
        /// position, into a new ResponseBodyStream.
        /// </summary>
        public IStream ResponseBody
        {
            get
            {
                // Each get returns a new ComStream wrapper around ResponseBodyStream.
                return ResponseBodyStream == null ? null : new ComStream(ResponseBodyStream);
            }

            set
            {
                if (value == null)
                {
                    ResponseBodyStream = null;
                    return;
                }
                var copy = new MemoryStream();
                // long.MaxValue means copy until the source ends; the two zero pointers skip
                // reporting the byte counts.
                value.CopyTo(new ComStream(copy), long.MaxValue, IntPtr.Zero, IntPtr.Zero);
                copy.Seek(0, SeekOrigin.Begin);
                ResponseBodyStream = copy;
            }
        }
        public Stream ResponseBodyStream { get; set; }
        public IDictionary ICAPResponseHeaders { get; set; }
        public Stream ResponseHTTPHeadersStream { get; set; }

        public ICAPResponse()
        {
            // IsViolation starts true, so a response counts as a violation unless a handler clears
            // it; only the 204 and 200 handlers can.
            IsViolation = true;
            ICAPResponseLine = "";
            ISTag = "";
            ResponseBodyStream = null;
            ICAPResponseHeaders = null;
            ResponseHTTPHeadersStream = null;
        }
    }
}
