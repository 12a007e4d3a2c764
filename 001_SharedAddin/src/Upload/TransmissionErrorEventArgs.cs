/*
 * Event data carrying a transmission error count, set once by the constructor and read-only to
 * handlers afterwards.
 */
using System;

namespace SharedAddin.Upload
{
    public class TransmissionErrorEventArgs : EventArgs
    {
        #region Construction and Destruction

        public int ErrorCount { get; private set; }

        public TransmissionErrorEventArgs(int pErrorCount)
        {
            ErrorCount = pErrorCount;
        }

        #endregion
    } 
}
