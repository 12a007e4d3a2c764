using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OfficeStandIn;
using OutlookHost;
using SharedAddin;
using SharedAddin.Entity;
using SharedAddin.Settings;
using SharedAddin.Util;
using Xunit;
using Exception = System.Exception;
using Forms = System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Tests of the add-in's jobs as its host loads it: each start installs the add-in's build
    /// folder (with the test assembly and the Outlook stand-in's loader) in a folder of the test's
    /// own and starts it in an application domain of its own, against an upload server stand-in.
    /// They run in the running add-in's collection, one at a time with the other tests that start
    /// Windows Forms in this process: Mono's Windows Forms starting in two domains at once crashes it.
    /// </summary>
    public abstract class HostedAddinTests : IDisposable
    {
        protected const int SEGMENT_SIZE = 16384;
        private static readonly string Build = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Build));
        private static readonly string Root = Path.GetFullPath(Path.Combine(Build, "..", "..", "..", ".."));
        private readonly List<Host> _hosts = new List<Host>();

        protected readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "HostedAddinTests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            _hosts.ForEach(h => h.Dispose());
            Directory.Delete(_folder, true);
        }

        protected string NewFile(string pName, int pSize)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "files")).FullName, pName);
            var content = new byte[pSize];
            new Random(pSize).NextBytes(content);
            File.WriteAllBytes(path, content);
            return path;
        }

        protected static string Digest(string pPath)
        {
            using (var sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(pPath)));
            }
        }

        /// <summary>
        /// Polls every 20 ms; fails after pMinutes, two unless told.
        /// </summary>
        protected static void Until(Func<bool> pCondition, string pWhat, int pMinutes = 2)
        {
            DateTime deadline = DateTime.UtcNow + TimeSpan.FromMinutes(pMinutes);
            while (!pCondition())
            {
                Assert.True(DateTime.UtcNow < deadline, "waited " + pMinutes + " minutes for " + pWhat);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The files the server stores, in its package folders.
        /// </summary>
        private protected static string[] Stored(UploadServiceTests.UploadServer pServer)
        {
            return Directory.GetDirectories(pServer.Folder).SelectMany(Directory.GetFiles).ToArray();
        }

        /// <summary>
        /// Starts Outlook at pVersion (11 with the 2003 add-in, 14 with the 2010 add-in) against the
        /// server; with pAfter, the same Outlook and add-in again, after they quit.
        /// </summary>
        private protected Host Start(int pVersion, UploadServiceTests.UploadServer pServer, Host pAfter = null)
        {
            var host = new Host(pVersion, pAfter == null ? Path.Combine(_folder, "host" + _hosts.Count) : pAfter.Folder, pServer.Port);
            _hosts.Add(host);
            return host;
        }

        /// <summary>
        /// A mail as the user sees it: subject, recipients, HTML body, each attachment's name and
        /// text, and whether it still carries the add-in's package tag.
        /// </summary>
        [Serializable]
        public sealed class Mail
        {
            public string Subject;
            public string To;
            public string Body;
            public bool Tagged;
            public List<KeyValuePair<string, string>> Attachments = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// The add-in installed in its folder and started in an application domain of its own.
        /// </summary>
        protected sealed class Host : IDisposable
        {
            private readonly AppDomain _domain;
            private bool _quit;

            public Host(int pVersion, string pFolder, int pPort)
            {
                Folder = pFolder;
                string part = pVersion == 11 ? "003_MailExpressOutlook2003Addin" : "005_MailExpressOutlook2010Addin";
                Install = Path.Combine(Folder, "install");
                if (!Directory.Exists(Install))
                {
                    Directory.CreateDirectory(Install);
                    // Not the files the add-in keeps beside itself, which the tests of the add-in in
                    // the Outlook stand-in write into the build folder meanwhile.
                    foreach (var file in Directory.GetFiles(Path.Combine(Root, part, "bin", Configuration, "net48"))
                                         .Where(f => !AddinInOutlookTests.AddinFiles.Contains(Path.GetFileName(f)))
                                         .Concat(new[] { "Tests.dll", "OutlookHost.exe" }.Select(f => Path.Combine(Build, f))))
                    {
                        File.Copy(file, Path.Combine(Install, Path.GetFileName(file)));
                    }
                }
                _domain = AppDomain.CreateDomain(part, null, new AppDomainSetup { ApplicationBase = Install });
                Addin = (HostedAddin)_domain.CreateInstanceAndUnwrap(typeof(HostedAddin).Assembly.FullName, typeof(HostedAddin).FullName);
                Addin.Start(pVersion, Path.Combine(Install, part.Substring(4) + ".dll"), Folder, pPort, SEGMENT_SIZE);
            }

            public string Folder { get; private set; }

            public string Install { get; private set; }

            public HostedAddin Addin { get; private set; }

            public string[] Packages
            {
                get { return Directory.GetDirectories(Path.Combine(Folder, "workspace", "Packages")); }
            }

            /// <summary>
            /// The add-in's log lines since its last start.
            /// </summary>
            public string[] Log()
            {
                using (var reader = new StreamReader(new FileStream(Path.Combine(Folder, "log", "MailExpressOutlookAddin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string[] lines = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                    return lines.Skip(Array.FindLastIndex(lines, l => l.Contains(" - Addin starting (version "))).ToArray();
                }
            }

            public void ExpectLog(string pEnd)
            {
                Until(() => Log().Any(l => l.EndsWith(pEnd)), "the log line " + pEnd);
            }

            /// <summary>
            /// Waits for the mail of that subject in the folder, one the add-in no longer tags.
            /// </summary>
            public Mail WaitForMail(OlDefaultFolders pFolder, string pSubject)
            {
                Mail mail = null;
                Until(() => (mail = Addin.Folder(pFolder).FirstOrDefault(m => m.Subject == pSubject && !m.Tagged)) != null, pSubject + " in " + pFolder);
                return mail;
            }

            public void Quit()
            {
                _quit = true;
                Addin.Quit();
                AppDomain.Unload(_domain);
            }

            public void Dispose()
            {
                if (!_quit)
                {
                    Quit();
                }
            }
        }
    }

    /// <summary>
    /// Outlook with the add-in, in the application domain a test made for it (VSTO, too, gives an
    /// add-in a domain of its own, so its singletons are its own): the in-memory Outlook at the
    /// host's version with its mailbox in the test's folder, the add-in loaded by the Outlook
    /// stand-in's own loader (and the main window's ribbon), on a UI thread with Outlook's
    /// transport. The test's calls are what a user does, and its own call behind the licence check.
    /// </summary>
    public sealed class HostedAddin : MarshalByRefObject
    {
        private readonly List<string> _deliveries = new List<string>();
        private OutlookApplication _outlook;
        private AddInLoader _loader;
        private RibbonHost _ribbon;
        private Forms.Control _ui;
        private Thread _thread;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Gives the add-in its registry settings (the upload server, the segment size, the log and
        /// workspace folders below pFolder), then starts Outlook and the add-in. The ping timer's
        /// first tick is put off for good, so the add-in pings only when it sends.
        /// </summary>
        public void Start(int pVersion, string pAddinPath, string pFolder, int pPort, int pSegmentSize)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey))
            {
                key.SetValue("Host", "localhost");
                key.SetValue("Port", pPort, RegistryValueKind.DWord);
                key.SetValue("LoginType", "MANUAL");
                key.SetValue("Username", Encryption.Protect("alice"));
                key.SetValue("Password", Encryption.Protect("secret"));
                key.SetValue("LogFileLocation", Path.Combine(pFolder, "log"));
                key.SetValue("FileStorePath", Path.Combine(pFolder, "workspace"));
                key.SetValue("ChunkSize", pSegmentSize, RegistryValueKind.DWord);
                key.SetValue("CommunicationTimeout", "00:00:20");
                // Mono's registry forgets unsaved values of a key once it is closed.
                key.Flush();
            }

            Exception error = null;
            var started = new ManualResetEvent(false);
            _thread = new Thread(() =>
            {
                try
                {
                    _ui = new Forms.Control();
                    _ui.CreateControl();
                    _outlook = new OutlookApplication(pVersion, OlAccountType.olPop3, "alice", "alice@example.org",
                        Directory.CreateDirectory(Path.Combine(pFolder, "outlook")).FullName);
                    _outlook.Note += pLine =>
                    {
                        lock (_deliveries)
                        {
                            if (pLine.StartsWith("delivered to "))
                            {
                                _deliveries.Add(pLine);
                            }
                        }
                    };
                    var transport = new Forms.Timer { Interval = 250 };
                    transport.Tick += delegate { _outlook.DeliverDueItems(); };
                    transport.Start();
                    _loader = new AddInLoader(_outlook, new TaskPaneList());
                    _loader.Load(pAddinPath);
                    if (_loader.Ribbon != null)
                    {
                        _ribbon = new RibbonHost(_loader.Ribbon, delegate { });
                        _ribbon.Load("Microsoft.Outlook.Explorer");
                    }
                    // The ping timer's first tick (then one every 30 seconds while the licence
                    // is refused) would set the licence flag again behind the test's back.
                    ((System.Timers.Timer)typeof(AddinState).GetField("_serverPingTimer", BindingFlags.NonPublic | BindingFlags.Instance)
                        .GetValue(AddinState.Instance)).Interval = int.MaxValue;
                    _loader.Start();
                }
                catch (Exception e)
                {
                    error = e;
                }
                started.Set();
                if (error == null)
                {
                    Forms.Application.Run();
                }
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            if (!started.WaitOne(TimeSpan.FromMinutes(1)) || error != null)
            {
                throw new InvalidOperationException("Outlook with the add-in did not start: " + error);
            }
        }

        /// <summary>
        /// The test's own call behind the licence check: until the add-in is connected and has
        /// merged the server's policy with the user's, one ping (connect answers that no licence is
        /// available; the policy follows), then the licence flag cleared. The add-in pings again
        /// before each package it creates, so a test calls this before each send.
        /// </summary>
        public void BehindLicenceCheck()
        {
            AddinState state = AddinState.Instance;
            if ((state.State & (ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY)) != ADDIN_STATE.NONE)
            {
                state.PingServer();
                Until(() => (state.State & (ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY)) == ADDIN_STATE.NONE && ClientPolicy.Instance.PolicyApplied,
                    "the connection and the policy");
            }
            state.State &= ~ADDIN_STATE.LICENSE_UNAVAILABLE;
        }

        public string State
        {
            get { return AddinState.Instance.State.ToString(); }
        }

        /// <summary>
        /// A new mail to pTo (separated by ;) with the files attached, sent.
        /// </summary>
        public void Send(string pTo, string pSubject, params string[] pFiles)
        {
            OnUi(() =>
            {
                var mail = (MailItem)_outlook.CreateItem(OlItemType.olMailItem);
                foreach (var address in pTo.Split(';'))
                {
                    mail.Recipients.Add(address.Trim()).Type = (int)OlMailRecipientType.olTo;
                }
                mail.Subject = pSubject;
                mail.HTMLBody = "<html><body><p>Please find them attached.</p></body></html>";
                foreach (var file in pFiles)
                {
                    mail.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                }
                mail.Send();
            });
        }

        public HostedAddinTests.Mail[] Folder(OlDefaultFolders pFolder)
        {
            var mails = new List<HostedAddinTests.Mail>();
            OnUi(() =>
            {
                foreach (MailItem item in _outlook.Session.GetDefaultFolder(pFolder).Items)
                {
                    var mail = new HostedAddinTests.Mail
                    {
                        Subject = item.Subject,
                        To = item.To,
                        Body = item.HTMLBody,
                        Tagged = item.UserProperties.Find(Properties.PackageGuidTag, true) != null
                    };
                    foreach (Attachment attachment in item.Attachments)
                    {
                        string copy = Path.GetTempFileName();
                        attachment.SaveAsFile(copy);
                        mail.Attachments.Add(new KeyValuePair<string, string>(attachment.DisplayName, File.ReadAllText(copy)));
                        File.Delete(copy);
                    }
                    mails.Add(mail);
                }
            });
            return mails.ToArray();
        }

        /// <summary>
        /// What Outlook's transport delivered: "delivered to &lt;recipients&gt;: &lt;subject&gt;".
        /// </summary>
        public string[] Deliveries()
        {
            lock (_deliveries)
            {
                return _deliveries.ToArray();
            }
        }

        /// <summary>
        /// The user deletes a mail waiting in the Outbox.
        /// </summary>
        public void DeleteFromOutbox(string pSubject)
        {
            OnUi(() =>
            {
                foreach (MailItem item in _outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderOutbox).Items)
                {
                    if (item.Subject == pSubject)
                    {
                        item.Delete();
                    }
                }
            });
        }

        /// <summary>
        /// What the user's Message Options keep in the add-in's settings and the user's policy.
        /// </summary>
        public void ChooseOptions(bool pReceiveDownloadNotifications, SERVER_UNAVAILABLE pServerUnavailable)
        {
            OnUi(() =>
            {
                AddinSettings.Instance.ReceiveDownloadNotifications = pReceiveDownloadNotifications;
                // Under the lock that a merge of the server's policy holds.
                lock (ClientPolicy.Instance)
                {
                    ClientPolicy.Instance.Settings.ServerUnavailableBehavior = pServerUnavailable;
                    ClientPolicy.Instance.Serialize();
                }
                AddinSettings.Instance.SaveAllSettings();
            });
        }

        /// <summary>
        /// The server's policy as the add-in holds it, its cache and digest, and the merged policy,
        /// as "name=value" lines.
        /// </summary>
        public string[] Policy()
        {
            PolicySettings server = ServerPolicy.Instance.Settings;
            PolicySettings merged = ClientPolicy.Instance.Settings;
            string digest;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey))
            using (var sha = SHA1.Create())
            {
                digest = Encryption.Unprotect((string)key.GetValue("PolicyDigest")) == BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(server.PolicyPath)))
                    ? "matches" : "differs";
            }
            return new[]
            {
                "server usage=" + server.UsageRequired,
                "server size=" + server.TotalFileSizeEnabled + " " + server.TotalFileSize + " " + server.TotalFileSizeUnit,
                "server unavailable=" + server.ServerUnavailableBehavior,
                "cache=" + Path.GetFileName(server.PolicyPath) + " digest " + digest,
                "merged usage=" + merged.UsageRequired,
                "merged size=" + merged.TotalFileSizeEnabled + " " + merged.TotalFileSize + " " + merged.TotalFileSizeUnit,
                "merged unavailable=" + merged.ServerUnavailableBehavior
            };
        }

        /// <summary>
        /// Clicks a control of the main window's ribbon.
        /// </summary>
        public void ClickRibbon(string pId)
        {
            OnUi(() => _ribbon.Controls("Microsoft.Outlook.Explorer", _outlook.Explorer).Single(c => c.Id == pId).Click());
        }

        /// <summary>
        /// The texts of the add-in's open windows and whether the status window offers to recover a
        /// package's mail.
        /// </summary>
        public string[] Windows()
        {
            var texts = new List<string>();
            OnUi(() =>
            {
                foreach (Forms.Form form in Forms.Application.OpenForms)
                {
                    texts.Add("window " + form.Text);
                    texts.AddRange(Children(form).Where(c => c.Visible && (c is Forms.Label || c is Forms.Button) && c.Text.Length > 0)
                        .Select(c => (c is Forms.Button ? "button " : "text ") + c.Text.Replace("&", string.Empty)));
                }
            });
            return texts.ToArray();
        }

        /// <summary>
        /// Presses the button, or ticks the check box, of that text (without accelerator marks)
        /// once one shows in an open window of the add-in.
        /// </summary>
        public void Press(string pText)
        {
            Forms.ButtonBase button = null;
            Until(() =>
            {
                OnUi(() => button = Forms.Application.OpenForms.Cast<Forms.Form>().SelectMany(Children).OfType<Forms.ButtonBase>()
                    .LastOrDefault(b => b.Visible && b.Enabled && b.Text.Replace("&", string.Empty) == pText));
                return button != null;
            }, "a button " + pText);
            var checkBox = button as Forms.CheckBox;
            if (checkBox != null)
            {
                OnUi(() => checkBox.Checked = !checkBox.Checked);
            }
            else
            {
                _ui.BeginInvoke((Action)((Forms.Button)button).PerformClick);
            }
        }

        /// <summary>
        /// The 2010 add-in's monitor check (MonitorValidator), over the monitors the add-in made and
        /// over its sent-items monitors alone.
        /// </summary>
        public bool[] ValidateMonitors()
        {
            object addin = Field(_loader.GetType().GetField("_addInBase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_loader), "_addin");
            var monitors = (SharedAddin.Monitors.MonitorManager)Field(addin, "_monitorManager");
            Type validator = Type.GetType("MailExpressOutlook2010Addin.Monitors.MonitorValidator, MailExpressOutlook2010Addin");
            var results = new bool[2];
            OnUi(() =>
            {
                results[0] = ((SharedAddin.Monitors.IMonitorValidator)Activator.CreateInstance(validator, new object[] { monitors.OutboxMonitors, monitors.SentItemMonitors })).ValidConfiguration();
                results[1] = ((SharedAddin.Monitors.IMonitorValidator)Activator.CreateInstance(validator, new object[] { new SharedAddin.Monitors.OutboxMonitor[0], monitors.SentItemMonitors })).ValidConfiguration();
            });
            return results;
        }

        /// <summary>
        /// Outlook quits: its Quit event, then the add-in's unload, as the Outlook stand-in does.
        /// </summary>
        public void Quit()
        {
            OnUi(() =>
            {
                _outlook.Exit();
                _loader.Shutdown();
                Forms.Application.ExitThread();
            });
            _thread.Join(TimeSpan.FromMinutes(1));
        }

        private static object Field(object pObject, string pName)
        {
            return pObject.GetType().GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pObject);
        }

        private static IEnumerable<Forms.Control> Children(Forms.Control pParent)
        {
            return pParent.Controls.Cast<Forms.Control>().SelectMany(c => new[] { c }.Concat(Children(c)));
        }

        private void OnUi(Action pAction)
        {
            IAsyncResult call = _ui.BeginInvoke(pAction);
            if (!call.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException("Outlook's UI thread did not answer within a minute");
            }
            _ui.EndInvoke(call);
        }

        private static void Until(Func<bool> pCondition, string pWhat)
        {
            DateTime deadline = DateTime.UtcNow + TimeSpan.FromMinutes(1);
            while (!pCondition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException("waited a minute for " + pWhat);
                }
                Thread.Sleep(100);
            }
        }
    }
}
