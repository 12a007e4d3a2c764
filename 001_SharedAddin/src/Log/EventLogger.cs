/*
 * Writes error messages to the Windows Application event log under a fixed source, and falls back
 * to the log4net Logger when the source could not be set up or a write fails. The static
 * constructor registers the source once. WriteMessage then picks the event log or the fallback
 * from the flag it set. The fallback is skipped without notice while Logger.Log is null.
 */
using System;
using System.Diagnostics;

namespace SharedAddin.Log
{
    public static class EventLogger
    {
        private const string EVENT_LOG_SOURCE = "Mail Express Outlook Add-in";
        private const string EVENT_LOG_NAME = "Application";

        /// <summary>
        /// Set only when the source exists or was created; if that step threw, it stays false and
        /// every message goes to the fallback.
        /// </summary>
        private static bool _configured;

        static EventLogger()
        {
            try
            {
                if(!EventLog.SourceExists(EVENT_LOG_SOURCE))
                {
                    EventLog.CreateEventSource(EVENT_LOG_SOURCE, EVENT_LOG_NAME);
                }

                _configured = true;
            }
            catch(Exception ex)
            {
                LogToFile("Error setting up event log logger", ex);
            }
        }

        /// <summary>
        /// pException must not be null. Only one level of inner exception message is included,
        /// alongside the outer message and its stack trace.
        /// </summary>
        public static void WriteEntry(string pMessage, Exception pException)
        {
            string message = String.Empty;

            if(pException.InnerException != null)
            {
                message = String.Format("Error Message \"{0}\", Exception Message \"{1}\", Inner Exception Message \"{2}\", Stack Trace \"{3}\"",
                                        pMessage, pException.Message, pException.InnerException.Message, pException.StackTrace);
            }
            else
            {
                message = String.Format("Error Message \"{0}\", Exception Message \"{1}\", Stack Trace \"{2}\"",
                                        pMessage, pException.Message, pException.StackTrace);
            }

            WriteMessage(message);
        }

        public static void WriteEntry(string pMessage)
        {
            WriteMessage(pMessage);
        }

        private static void WriteMessage(string pMessage)
        {
            try
            {
                // If the event log write throws, the fallback receives only the write error and
                // its exception, not the original message.
                if(_configured)
                {
                    EventLog.WriteEntry(EVENT_LOG_SOURCE, pMessage, EventLogEntryType.Error);
                }
                else
                {
                    LogToFile(pMessage);
                }
            }
            catch(Exception ex)
            {
                LogToFile("Error writing to event log", ex);
            }
        }

        private static void LogToFile(string pMessage, Exception pException)
        {
            if(Logger.Log != null)
            {
                Logger.Log.Error(pMessage, pException);
            }
        }

        private static void LogToFile(string pMessage)
        {
            if(Logger.Log != null)
            {
                Logger.Log.Error(pMessage);
            }
        }
    }
}
