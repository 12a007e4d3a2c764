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
    /// loads MailExpressOutlook2003Addin.dll from its build folder, and a user types commands. The
    /// stand-in runs with a home folder of its own, so the add-in's registry settings, its log and
    /// its workspace stay apart from the other tests'. The files the add-in keeps beside itself
    /// are removed before and after.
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
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private readonly Process _outlook;

        public Addin2003Tests()
        {
            DeleteAddinFiles();
            Directory.CreateDirectory(_home);
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" 11 \"{1}\"",
                Path.Combine(Root, "stubs", "OutlookHost", "bin", Configuration, "net48", "OutlookHost.exe"),
                Path.Combine(AddinFolder, "MailExpressOutlook2003Addin.dll")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["HOME"] = _home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            _outlook = Process.Start(start);
            new Thread(() =>
            {
                string line;
                while ((line = _outlook.StandardOutput.ReadLine()) != null)
                {
                    _lines.Add(line);
                }
                _lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            Expect(l => l.StartsWith("ready outlook 11."));
        }

        public void Dispose()
        {
            if (!_outlook.HasExited)
            {
                _outlook.Kill();
                _outlook.WaitForExit(10000);
            }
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
        /// The lines up to and with the first that matches; fails after a minute without one.
        /// </summary>
        private List<string> Expect(Func<string, bool> pMatch)
        {
            var lines = new List<string>();
            var deadline = DateTime.UtcNow + Wait;
            string line;
            while (_lines.TryTake(out line, Max(deadline - DateTime.UtcNow)))
            {
                lines.Add(line);
                if (pMatch(line))
                {
                    return lines;
                }
            }
            throw new Xunit.Sdk.XunitException("no awaited line from the Outlook stand-in; it printed:\n" + string.Join("\n", lines));
        }

        private static TimeSpan Max(TimeSpan pLeft)
        {
            return pLeft > TimeSpan.Zero ? pLeft : TimeSpan.Zero;
        }

        /// <summary>
        /// Types a command and returns what it printed, up to its "ok" line.
        /// </summary>
        private List<string> Command(string pLine)
        {
            var verb = pLine.Split(' ')[0];
            _outlook.StandardInput.WriteLine(pLine);
            var lines = Expect(l => l == "ok " + verb || l.StartsWith("error " + verb + ":"));
            Assert.Equal("ok " + verb, lines.Last());
            return lines;
        }

        /// <summary>
        /// Repeats a command every half second until its output has a line that matches.
        /// </summary>
        private List<string> Poll(string pLine, Func<string, bool> pMatch)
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

        [Fact]
        public void Start_ShowsTheToolbar_KeepsTheLicenceState_SendsUnmanaged_AndShutsDownAtQuit()
        {
            var log = Path.Combine(_home, "log");
            var attachment = Path.Combine(_home, "report.txt");
            File.WriteAllText(attachment, "quarterly figures");

            List<string> toolbar = Command("buttons");
            Assert.Contains(toolbar, l => l.Contains(" type=popup visible=True ") && l.EndsWith(" label=Attachment Links"));
            Assert.Contains(toolbar, l => l.Contains(" type=button visible=True ") && l.EndsWith(" label=Show Status"));

            // The General Configuration window is modal: its click answers once it closes.
            _outlook.StandardInput.WriteLine("click Configuration...");
            Poll("forms", l => l.EndsWith(" caption=General Configuration"));
            Command("fill tbServerHost localhost");
            Command("fill spPort 1");
            Command("fill cmbLoginType User name and password");
            Command("fill tbUsername alice");
            Command("fill tbPassword secret");
            Command("fill tbLogFileLocation " + log);
            Command("press OK");
            Expect(l => l == "ok click");

            Command("click Show Status");
            Poll("forms", l => l.StartsWith("text form=") && l.Contains("licence"));

            Command("new");
            Command("to bob@example.org");
            Command("subject Quarterly report");
            Command("attach " + attachment);
            Command("send");
            Poll("list Sent Items", l => l.StartsWith("item 1 "));
            List<string> sent = Command("show Sent Items 1");
            Assert.Contains("attachment 1 size=17 blocked=False name=report.txt", sent);

            _outlook.StandardInput.WriteLine("quit");
            Expect(l => l == "bye");
            Assert.True(_outlook.WaitForExit((int)Wait.TotalMilliseconds), "the Outlook stand-in did not end after quit");
            Assert.Contains(File.ReadAllLines(Path.Combine(log, "MailExpressOutlookAddin.log")), l => l.EndsWith(" INFO  SharedAddin - Addin shut down"));
        }
    }
}
