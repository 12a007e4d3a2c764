using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using SharedAddin.Settings;

namespace SharedAddin.Log
{
    /// <summary>
    /// The add-in's log4net log. Load configures it from the settings; until then Log is null, which
    /// EventLogger and AddinSettings check before writing.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// The file name GeneralConfiguration creates in the chosen folder when it validates it.
        /// </summary>
        private const string LOG_FILE_NAME = "MailExpressOutlookAddin.log";
        private const string LOG_PATTERN = "%date [%thread] %-5level %logger - %message%newline%exception";

        private static readonly object _padlock = new object();
        private static FileAppender _fileAppender;

        public static ILog Log { get; private set; }

        /// <summary>
        /// Creates the log and points it at the configured log file location. Call after the
        /// settings are loaded.
        /// </summary>
        public static void Load()
        {
            lock (_padlock)
            {
                Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly);
                hierarchy.Configured = true;
                Log = LogManager.GetLogger(typeof(Logger).Assembly, "SharedAddin");
            }

            SetLogFileLocation(AddinSettings.Instance.LogFileLocation);
        }

        /// <summary>
        /// Moves the log file into pLogFileLocation: the current file is closed and later entries
        /// go to the new one. An empty location writes no file until one is set.
        /// </summary>
        public static void SetLogFileLocation(string pLogFileLocation)
        {
            lock (_padlock)
            {
                Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Logger).Assembly);

                if (_fileAppender != null)
                {
                    hierarchy.Root.RemoveAppender(_fileAppender);
                    _fileAppender.Close();
                    _fileAppender = null;
                }

                if (!string.IsNullOrEmpty(pLogFileLocation))
                {
                    var layout = new PatternLayout(LOG_PATTERN);
                    layout.ActivateOptions();

                    // Appender failures, such as a folder that cannot be written, go to the event
                    // log through ErrorHandler instead of being lost.
                    _fileAppender = new FileAppender
                    {
                        File = Path.Combine(pLogFileLocation, LOG_FILE_NAME),
                        AppendToFile = true,
                        Layout = layout,
                        ErrorHandler = new ErrorHandler()
                    };
                    _fileAppender.ActivateOptions();
                    hierarchy.Root.AddAppender(_fileAppender);
                }
            }
        }
    }
}
