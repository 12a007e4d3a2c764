using System;
using log4net.Core;

namespace SharedAddin.Log
{
    /// <summary>
    /// log4net error handler that forwards appender errors to the event log. After the first error
    /// is logged, later ones are suppressed unless they are network related.
    /// </summary>
    internal class ErrorHandler : IErrorHandler
    {
        private bool _loggedInitialError;

        public ErrorHandler()
        {
            _loggedInitialError = false;
        }

        #region IErrorHandler Members

        public void Error(string pMessage)
        {
            LogToEventLog(pMessage, null);
        }

        public void Error(string pMessage, Exception pException)
        {
            LogToEventLog(pMessage, pException);
        }

        public void Error(string pMessage, Exception pException, ErrorCode pErrorCode)
        {
            string message = string.Format("{0} Error Code {1}", pMessage, pErrorCode);
            LogToEventLog(message, pException);
        }

        #endregion

        private void LogToEventLog(string pMessage, Exception pException)
        {
            // Network errors are detected by a case-insensitive "network" in the exception
            // message. A null exception never counts.
            bool networkError = pException != null && pException.Message.ToLower().Contains("network");

            if(!_loggedInitialError || networkError)
            {
                if(pException != null)
                {
                    EventLogger.WriteEntry(pMessage, pException);
                }
                else
                {
                    EventLogger.WriteEntry(pMessage);
                }

                // If the exception is pertaining to network issues
                // reset the initial flag so that every error will be logged. This will ensure that when
                // the network connectivty is reestablished, the errors are
                // propogated to the log file once more
                if(networkError)
                {
                    _loggedInitialError = false;
                }
                else
                {
                    // For the sequence network, network, other, other, the first three are logged
                    // and the last is suppressed.
                    _loggedInitialError = true;
                }
            }
        }
    }
}
