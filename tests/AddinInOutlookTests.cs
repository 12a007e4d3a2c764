using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An add-in started as the README starts it: the Outlook stand-in at the add-in's version
    /// loads its assembly from its build folder, and a user types commands. The Outlook stand-in
    /// runs with a home folder of its own, so the add-in's registry settings, log and workspace stay
    /// apart from the other tests'. The files the add-in keeps beside itself are removed before and
    /// after.
    /// </summary>
    public abstract class AddinInOutlookTests : IDisposable
    {
        /// <summary>
        /// Tests of one add-in share the files beside it, so they run one after another.
        /// </summary>
        public const string Outlook2003 = "The 2003 add-in in Outlook";
        public const string Outlook2010 = "The 2010 add-in in Outlook";

        protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        internal static readonly string[] AddinFiles = { "user.policy", "cached.policy", "send.options", "settings.config" };
        private static readonly string Build = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Build));
        private static readonly string Root = Path.GetFullPath(Path.Combine(Build, "..", "..", "..", ".."));
        protected readonly string _addinFolder;
        private readonly string _addinName;
        private readonly int _version;

        protected readonly string _home;

        /// <summary>
        /// pPart is the add-in's folder, pAddinName its assembly's and namespace's name.
        /// </summary>
        protected AddinInOutlookTests(string pPart, string pAddinName, int pVersion)
        {
            _addinFolder = Path.Combine(Root, pPart, "bin", Configuration, "net48");
            _addinName = pAddinName;
            _version = pVersion;
            _home = Path.Combine(Path.GetTempPath(), GetType().Name + "-" + Guid.NewGuid().ToString("N"));
            DeleteAddinFiles();
            Directory.CreateDirectory(_home);
        }

        public void Dispose()
        {
            DeleteAddinFiles();
            Directory.Delete(_home, true);
        }

        private void DeleteAddinFiles()
        {
            foreach (var file in AddinFiles)
            {
                File.Delete(Path.Combine(_addinFolder, file));
            }
        }

        /// <summary>
        /// Starts the Outlook stand-in with the add-in, under the home folder of the test.
        /// </summary>
        protected Outlook StartOutlook()
        {
            return new Outlook(_home, _version, Path.Combine(_addinFolder, _addinName + ".dll"), _addinName + ".ThisAddIn");
        }

        /// <summary>
        /// The Outlook stand-in with an add-in, its standard input and output.
        /// </summary>
        protected sealed class Outlook : IDisposable
        {
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
            private readonly Process _process;

            public Outlook(string pHome, int pVersion, string pAddinPath, string pAddinType)
            {
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                    Path.Combine(Root, "stubs", "OutlookHost", "bin", Configuration, "net48", "OutlookHost.exe"),
                    pVersion, pAddinPath))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                start.EnvironmentVariables["HOME"] = pHome;
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                _process = Process.Start(start);
                new Thread(() =>
                {
                    string line;
                    while ((line = _process.StandardOutput.ReadLine()) != null)
                    {
                        _lines.Add(line);
                    }
                    _lines.CompleteAdding();
                }) { IsBackground = true }.Start();
                try
                {
                    Expect(l => l == "addin loaded " + pAddinType);
                    Expect(l => l.StartsWith("ready outlook " + pVersion + "."));
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit(10000);
                }
            }

            /// <summary>
            /// The lines up to and with the first that matches; fails after a minute without one.
            /// </summary>
            public List<string> Expect(Func<string, bool> pMatch)
            {
                var lines = new List<string>();
                var deadline = DateTime.UtcNow + Wait;
                string line;
                while (_lines.TryTake(out line, TimeSpan.FromTicks(Math.Max(0, (deadline - DateTime.UtcNow).Ticks))))
                {
                    lines.Add(line);
                    if (pMatch(line))
                    {
                        return lines;
                    }
                }
                throw new Xunit.Sdk.XunitException("no awaited line from the Outlook stand-in; it printed:\n" + string.Join("\n", lines));
            }

            /// <summary>
            /// Types a command; a command that opens a modal window answers once the window closes.
            /// </summary>
            public void Type(string pLine)
            {
                _process.StandardInput.WriteLine(pLine);
            }

            /// <summary>
            /// Types a command and returns what it printed, up to its "ok" line.
            /// </summary>
            public List<string> Command(string pLine)
            {
                var verb = pLine.Split(' ')[0];
                Type(pLine);
                var lines = Expect(l => l == "ok " + verb || l.StartsWith("error " + verb + ":"));
                Assert.Equal("ok " + verb, lines.Last());
                return lines;
            }

            /// <summary>
            /// Repeats a command every half second until its output has a line that matches.
            /// </summary>
            public List<string> Poll(string pLine, Func<string, bool> pMatch)
            {
                var deadline = DateTime.UtcNow + Wait;
                var lines = Command(pLine);
                while (!lines.Any(pMatch) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(500);
                    lines = Command(pLine);
                }
                Assert.True(lines.Any(pMatch), string.Join("\n", lines));
                return lines;
            }

            /// <summary>
            /// Clicks the control that opens the General Configuration window and gives the add-in
            /// the upload server stand-in's connection and a log folder; the window is modal, so
            /// the click answers once OK closes it.
            /// </summary>
            public void Configure(string pControl, int pPort, string pLog)
            {
                Type("click " + pControl);
                Poll("forms", l => l.EndsWith(" caption=General Configuration"));
                FillConnection(pPort, "secret");
                Command("fill tbLogFileLocation " + pLog);
                Command("press OK");
                Expect(l => l == "ok click");
            }

            /// <summary>
            /// Types the upload server stand-in's connection into the open General Configuration
            /// window, with that password.
            /// </summary>
            public void FillConnection(int pPort, string pPassword)
            {
                Command("fill tbServerHost localhost");
                Command("fill spPort " + pPort);
                Command("fill cmbLoginType User name and password");
                Command("fill tbUsername alice");
                Command("fill tbPassword " + pPassword);
            }

            /// <summary>
            /// Quits and waits for the process to end.
            /// </summary>
            public void Quit()
            {
                Type("quit");
                Expect(l => l == "bye");
                Assert.True(_process.WaitForExit((int)Wait.TotalMilliseconds), "the Outlook stand-in did not end after quit");
            }
        }

        /// <summary>
        /// Waits up to a minute for the add-in's log, since the add-in's last start, to hold a line
        /// that ends so.
        /// </summary>
        protected static void ExpectLog(string pFolder, string pEnd)
        {
            var deadline = DateTime.UtcNow + Wait;
            var lines = new string[0];
            while (!lines.Any(l => l.EndsWith(pEnd)) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(500);
                using (var reader = new StreamReader(new FileStream(Path.Combine(pFolder, "MailExpressOutlookAddin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    lines = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                    lines = lines.Skip(Array.FindLastIndex(lines, l => l.Contains(" - Addin starting (version "))).ToArray();
                }
            }
            Assert.Contains(lines, l => l.EndsWith(pEnd));
        }
    }
}
