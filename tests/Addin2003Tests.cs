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
    /// The 2003 add-in (003) started as the README starts it: the Outlook stand-in at version 11
    /// loads MailExpressOutlook2003Addin.dll from its build folder, and a user types commands,
    /// against the upload server stand-in. The Outlook stand-in runs with a home folder of its own,
    /// so the add-in's registry settings, log and workspace stay apart from the other tests'. The
    /// files the add-in keeps beside itself are removed before and after.
    /// </summary>
    public sealed class Addin2003Tests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private static readonly string[] AddinFiles = { "user.policy", "cached.policy", "send.options", "settings.config" };
        private static readonly string Build = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Build));
        private static readonly string Root = Path.GetFullPath(Path.Combine(Build, "..", "..", "..", ".."));
        private static readonly string AddinFolder = Path.Combine(Root, "003_MailExpressOutlook2003Addin", "bin", Configuration, "net48");

        private readonly string _home = Path.Combine(Path.GetTempPath(), "Addin2003Tests-" + Guid.NewGuid().ToString("N"));

        public Addin2003Tests()
        {
            DeleteAddinFiles();
            Directory.CreateDirectory(_home);
        }

        public void Dispose()
        {
            DeleteAddinFiles();
            Directory.Delete(_home, true);
        }

        private static void DeleteAddinFiles()
        {
            foreach (var file in AddinFiles)
            {
                File.Delete(Path.Combine(AddinFolder, file));
            }
        }

        /// <summary>
        /// The Outlook stand-in with the 2003 add-in, its standard input and output.
        /// </summary>
        private sealed class Outlook : IDisposable
        {
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
            private readonly Process _process;

            public Outlook(string pHome)
            {
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" 11 \"{1}\"",
                    Path.Combine(Root, "stubs", "OutlookHost", "bin", Configuration, "net48", "OutlookHost.exe"),
                    Path.Combine(AddinFolder, "MailExpressOutlook2003Addin.dll")))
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
                    Expect(l => l == "addin loaded MailExpressOutlook2003Addin.ThisAddIn");
                    Expect(l => l.StartsWith("ready outlook 11."));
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
        private static void ExpectLog(string pFolder, string pEnd)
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

        [Fact]
        public void Start_ShowsTheToolbar_HoldsTheLicenceState_SendsUnmanaged_AndShutsDownAtQuit()
        {
            var log = Path.Combine(_home, "log");
            var attachment = Path.Combine(_home, "report.txt");
            File.WriteAllText(attachment, "quarterly figures");

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                // First start: the toolbar and its popup, then the connection set in the General
                // Configuration window, which the add-in keeps; quit shuts the add-in down.
                using (var outlook = new Outlook(_home))
                {
                    List<string> toolbar = outlook.Command("buttons");
                    Assert.Contains(toolbar, l => l.Contains(" type=popup visible=True ") && l.EndsWith(" label=Attachment Links"));
                    Assert.Contains(toolbar, l => l.Contains(" type=button visible=True ") && l.EndsWith(" label=Show Status"));

                    outlook.Type("click Configuration...");
                    outlook.Poll("forms", l => l.EndsWith(" caption=General Configuration"));
                    outlook.Command("fill tbServerHost localhost");
                    outlook.Command("fill spPort " + server.Port);
                    outlook.Command("fill cmbLoginType User name and password");
                    outlook.Command("fill tbUsername alice");
                    outlook.Command("fill tbPassword secret");
                    outlook.Command("fill tbLogFileLocation " + log);
                    outlook.Command("press OK");
                    outlook.Expect(l => l == "ok click");

                    outlook.Quit();
                    ExpectLog(log, " INFO  SharedAddin - Addin shut down");
                }

                // Second start: the first ping reaches the upload server, which has no licence to
                // give; the add-in stays disabled and sends the mail as it is.
                using (var outlook = new Outlook(_home))
                {
                    ExpectLog(log, " was pinged and received response No licence available");
                    outlook.Command("click Show Status");
                    outlook.Poll("forms", l => l == "text form=1 No client licence is available from the server.");

                    outlook.Command("new");
                    outlook.Command("to bob@example.org");
                    outlook.Command("subject Quarterly report");
                    outlook.Command("attach " + attachment);
                    outlook.Command("send");
                    ExpectLog(log, " Not processing email since the addin is disabled and the email is not an account invitation");
                    outlook.Poll("list Sent Items", l => l.StartsWith("item 1 attachments=1 "));
                    Assert.Contains("attachment 1 size=17 blocked=False name=report.txt", outlook.Command("show Sent Items 1"));
                    Assert.Empty(Directory.GetFileSystemEntries(server.Folder));

                    outlook.Quit();
                }
            }
        }
    }
}
