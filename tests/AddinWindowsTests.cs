using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using SharedAddin;
using SharedAddin.Entity;
using SharedAddin.GUI.Forms;
using SharedAddin.Settings;
using SharedAddin.Util;
using Xunit;
using Forms = System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// The add-in's windows, opened from its buttons in the Outlook stand-in as a user opens them,
    /// on each host that derives from this class (Addin2003Tests, Addin2010Tests), against the
    /// upload server stand-in: each window's fields set, its OK pressed and what it saved read back.
    /// </summary>
    public abstract class AddinWindowsTests : AddinInOutlookTests
    {
        private const string RegistryValues = ".mono/registry/CurrentUser/software/caldavel/mail express outlook addin/settings/values.xml";

        protected AddinWindowsTests(string pPart, string pAddinName, int pVersion)
            : base(pPart, pAddinName, pVersion)
        {
        }

        /// <summary>
        /// The buttons that open General Configuration, Message Options, About, the help guide, the
        /// knowledge base and the developer tools.
        /// </summary>
        protected abstract string[] WindowButtons { get; }

        /// <summary>
        /// A value the add-in keeps in its registry settings (Mono's registry under the home
        /// folder), or null.
        /// </summary>
        private string Registry(string pName)
        {
            var file = Path.Combine(_home, RegistryValues);
            return File.Exists(file)
                ? XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == pName).Select(v => v.Value).FirstOrDefault()
                : null;
        }

        /// <summary>
        /// Registry settings given before the add-in's first start, as an administrator gives them.
        /// </summary>
        protected void SetRegistry(params XElement[] pValues)
        {
            var file = Path.Combine(_home, RegistryValues);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XDocument(new XElement("values", pValues)).Save(file);
        }

        protected static XElement RegistryValue(string pName, object pValue)
        {
            return new XElement("value", new XAttribute("name", pName), new XAttribute("type", pValue is int ? "int" : "string"), pValue);
        }

        /// <summary>
        /// The add-in's file of that name beside it (UTF-16 XML): the text of each element named.
        /// </summary>
        private string[] AddinFile(string pFile, params string[] pElements)
        {
            var root = XDocument.Load(Path.Combine(_addinFolder, pFile)).Root;
            return pElements.Select(e => (string)root.Element(e)).ToArray();
        }

        [Fact]
        public void GeneralConfiguration_TestConnectionShowsTheServersAnswer_OkSavesTheConnectionProtected()
        {
            var log = Path.Combine(_home, "log");

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            using (var outlook = StartOutlook())
            {
                outlook.Type("click " + WindowButtons[0]);
                outlook.Poll("forms", l => l.EndsWith(" caption=General Configuration"));
                outlook.FillConnection(server.Port, "wrong");
                outlook.Command("fill tbLogFileLocation " + log);

                // Test Connection runs checkVersion and connect: a wrong password gets the
                // credentials message, the right one the server's licence refusal.
                outlook.Command("press Test Connection");
                outlook.Poll("forms", l => l.EndsWith(" The connection test failed. The user name or password is incorrect."));
                outlook.Command("press OK");
                outlook.Command("fill tbPassword secret");
                outlook.Command("press Test Connection");
                outlook.Poll("forms", l => l.EndsWith(" The connection test failed. (No licence available)"));
                outlook.Command("press OK");

                // OK saves the connection, the credentials protected, and connects.
                outlook.Poll("forms", l => l.Contains(" enabled=True label=OK"));
                outlook.Command("press OK");
                outlook.Expect(l => l == "ok click");
                Assert.Equal(new[] { "localhost", server.Port.ToString(), "MANUAL", log },
                    new[] { "Host", "Port", "LoginType", "LogFileLocation" }.Select(Registry));
                Assert.DoesNotContain("alice", Registry("Username"));
                Assert.DoesNotContain("secret", Registry("Password"));
                ExpectLog(log, " The policy has been loaded");

                // Opened again, the window shows what it saved.
                outlook.Type("click " + WindowButtons[0]);
                List<string> form = outlook.Poll("forms", l => l.EndsWith(" caption=General Configuration"));
                Assert.Contains(form, l => l.EndsWith(" name=tbUsername value=alice"));
                Assert.Contains(form, l => l.EndsWith(" name=tbPassword value=******"));
                Assert.Contains(form, l => l.EndsWith(" name=spPort value=" + server.Port));
                outlook.Command("press Cancel");
                outlook.Expect(l => l == "ok click");
                outlook.Quit();
            }
        }

        [Fact]
        public void MessageOptions_ShowsTheServersChoicesDisabled_ChecksTheLinkLifetime_OkSavesTheUsersPolicy()
        {
            var log = Path.Combine(_home, "log");

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            using (var outlook = StartOutlook())
            {
                outlook.Configure(WindowButtons[0], server.Port, log);
                ExpectLog(log, " The policy has been loaded");
                outlook.Type("click " + WindowButtons[1]);

                // The server's policy always sends attachments as links and queues while it is
                // away, so the other choices are disabled.
                List<string> form = outlook.Poll("forms", l => l.EndsWith(" caption=Options"));
                Assert.Contains(form, l => l.Contains(" enabled=False name=rbNotRequired "));
                Assert.Contains(form, l => l.Contains(" enabled=False name=rbBasedOnPolicy "));
                outlook.Command("fill tabOptions Server Unavailable");
                form = outlook.Command("forms");
                Assert.Contains(form, l => l.Contains(" enabled=True name=rbWaitForServer value=True "));
                Assert.Contains(form, l => l.Contains(" enabled=False name=rbPromptSender "));

                // A link lifetime out of its range keeps the window open with the code's message.
                outlook.Command("fill tabOptions Sending");
                outlook.Command("fill chbLinkExpiration True");
                outlook.Command("fill spLinkExpiration 100");
                outlook.Command("press OK");
                outlook.Poll("forms", l => l.EndsWith(" name=cmbLinkExpiration text=Enter a link lifetime from 1 to 99."));

                outlook.Command("fill spLinkExpiration 3");
                outlook.Command("fill cmbLinkExpiration Days");
                outlook.Command("fill chbPickupAuthentication True");
                outlook.Command("fill chbReceiveDownloadNotification True");
                outlook.Command("fill cmbLanguage English (United States)");
                outlook.Command("fill tabOptions Reply Link");
                outlook.Command("fill rbIncludeReplyLinkWhenManaged True");
                outlook.Command("press OK");
                outlook.Expect(l => l == "ok click");

                Assert.Equal(new[] { "true", "3", "DAYS", "true", "WHEN_MANAGED" }, AddinFile("user.policy",
                    "LinkExpirationEnabled", "LinkExpiration", "LinkExpirationUnit", "PickupAuthentication", "ReplyLinkIncluded"));
                Assert.Equal(new[] { "true" }, AddinFile("settings.config", "ReceiveDownloadNotifications"));
                Assert.Equal("en-US", Registry("Language"));
                outlook.Quit();
            }
        }

        [Fact]
        public void AboutHelpGuideAndKnowledgeBase_ShowTheVersion_AndOpenTheShippedHelpPage()
        {
            var log = Path.Combine(_home, "log");
            SetRegistry(RegistryValue("LogFileLocation", log));

            using (var outlook = StartOutlook())
            {
                outlook.Type("click " + WindowButtons[2]);
                List<string> about = outlook.Poll("forms", l => l.EndsWith(" caption=About"));
                Assert.Contains(about, l => l.StartsWith("text form=1 Version ") && l.Length > "text form=1 Version ".Length);
                outlook.Command("press OK");
                outlook.Expect(l => l == "ok click");

                // The help guide's page ships beside the add-in; no browser starts here, so the
                // code's own message follows and the log names the page.
                outlook.Type("click " + WindowButtons[3]);
                outlook.Poll("forms", l => l.EndsWith(" The help guide for English (United States) could not be opened."));
                outlook.Command("press OK");
                outlook.Expect(l => l == "ok click");
                var page = Path.Combine(_addinFolder, "help", "en_US", "index.htm");
                ExpectLog(log, " ERROR SharedAddin - Launching help guide page " + page);
                Assert.Contains("<a href=\"changing_the_message_format.htm\">", File.ReadAllText(page));

                outlook.Command("click " + WindowButtons[4]);
                ExpectLog(log, " ERROR SharedAddin - Launching knowledgebase");
                outlook.Quit();
            }
        }

        [Fact]
        public void DeveloperTools_SendTestMails_AndInjectAServiceResult()
        {
            var log = Path.Combine(_home, "log");
            SetRegistry(RegistryValue("UseDeveloperTools", 1), RegistryValue("LogFileLocation", log));

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            using (var outlook = StartOutlook())
            {
                outlook.Command("click " + WindowButtons[5]);
                outlook.Poll("forms", l => l.EndsWith(" caption=Developer Tools"));
                outlook.Command("fill tbEmailCount 2");
                outlook.Command("fill tbTo bob@example.org");
                outlook.Command("fill tbSubject Load test");
                outlook.Command("fill tbBody Hello");
                outlook.Command("press Send");
                outlook.Poll("list Sent Items", l => l.StartsWith("item 2 ") && l.EndsWith(" to=bob@example.org subject=Load test 2"));

                // Connect answers what the tool injects, as the connection test shows.
                outlook.Command("fill tabControl Web Service Response Tester");
                outlook.Command("fill cbConnect True");
                outlook.Command("fill cbInvalidRequest True");
                outlook.Command("press Apply");
                outlook.Type("click " + WindowButtons[0]);
                outlook.Poll("forms", l => l.EndsWith(" caption=General Configuration"));
                outlook.FillConnection(server.Port, "secret");
                outlook.Command("press Test Connection");
                outlook.Poll("forms", l => l.EndsWith(" The connection test failed. (Invalid request)"));
                outlook.Command("press OK");
                outlook.Poll("forms", l => l.Contains(" enabled=True label=Cancel"));
                outlook.Command("press Cancel");
                outlook.Expect(l => l == "ok click");
                outlook.Quit();
            }
        }
    }

    /// <summary>
    /// The windows of the running add-in that a licence opens: the Send Options window of one
    /// mail, from the Send Options button of the mail's window (the Outlook 2003 toolbar the
    /// add-in adds), and the status window's view of a package. The button is disabled while the
    /// add-in has no licence, so these tests begin behind the check by their own call: the add-in
    /// is pointed at an upload server stand-in and its state cleared, which reconnects it and loads
    /// the server's policy; the connection settings and the state are put back afterwards.
    /// </summary>
    public sealed partial class SharedAddinTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        private static void WaitUntil(Func<bool> pCondition, string pWhat)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (!pCondition())
            {
                Assert.True(DateTime.UtcNow < deadline, "waited a minute for " + pWhat);
                Thread.Sleep(200);
            }
        }

        private static T Field<T>(Forms.Form pForm, string pName) where T : Forms.Control
        {
            return (T)pForm.Controls.Find(pName, true).Single();
        }

        [Fact]
        public void SendOptions_KeepsEachOptionForThatMail_WhereItsSendLooksThemUp_AndInSendOptions()
        {
            using (var window = new MailWindow(_addin, OlBodyFormat.olFormatHTML))
            {
                Forms.Form form = window.Click();
                Assert.IsType<SendOptions>(form);
                _addin.OnUi(() =>
                {
                    foreach (var name in new[] { "chbManageEmbeddedAttachments", "chbPickupAuthentication", "chbReceiveDownloadNotification",
                                                 "chbSendPickupPageLinkOnly", "chbRequirePasswordForDownload", "chbLinkExpiration", "chbExpireLinkOnFirstVisit" })
                    {
                        Field<Forms.CheckBox>(form, name).Checked = true;
                    }
                    Field<Forms.TextBox>(form, "tbPassword").Text = "open sesame";
                    Field<Forms.TextBox>(form, "tbPasswordConfirm").Text = "open sesame";
                    Field<Forms.NumericUpDown>(form, "spLinkExpiration").Value = 3;
                    Field<Forms.ComboBox>(form, "cmbLinkExpiration").SelectedIndex = (int)LINK_EXPIRATION_UNIT.DAYS;
                    Field<Forms.ComboBox>(form, "cmbLanguage").SelectedIndex = 0;
                    Field<Forms.Button>(form, "btnOK").PerformClick();
                });
                WaitUntil(() => window.OpenForm() == null, "Send Options to close");

                // The send looks the mail's options up by the key the mail carries.
                PackageSettings options = SendOptions.GetPackageSettingsForEmail(window.Email);
                Assert.True(options.ManageEmbeddedAttachments && options.PickupAuthentication && options.ReceiveDownloadNotifications &&
                            options.SendPickupPageLinkOnly && options.RequirePasswordForDownload && options.LinkExpirationEnabled &&
                            options.ExpireLinkOnFirstVisit);
                Assert.Equal(Tuple.Create(3, LINK_EXPIRATION_UNIT.DAYS, "en-US"), Tuple.Create(options.LinkExpiration, options.LinkExpirationUnit, options.Language));
                Assert.DoesNotContain("open sesame", options.PasswordForDownload);
                Assert.Equal("open sesame", Encryption.Unprotect(options.PasswordForDownload));

                // send.options (written at shutdown) keeps them under that key.
                SendOptions.Serialize();
                string key = null;
                _addin.OnUi(() => key = window.Email.Properties.GetPropertyValue(SharedAddin.Entity.Properties.SendOptionsGuidTag));
                using (var file = File.OpenRead(Path.Combine(SharedAddin.Assembly.AssemblyPath, "send.options")))
                {
                    var kept = (SerializableDictionary<string, PackageSettings>)new XmlSerializer(typeof(SerializableDictionary<string, PackageSettings>)).Deserialize(file);
                    Assert.Equal(options.PasswordForDownload, kept[key].PasswordForDownload);
                    Assert.Equal(Tuple.Create(3, LINK_EXPIRATION_UNIT.DAYS), Tuple.Create(kept[key].LinkExpiration, kept[key].LinkExpirationUnit));
                }
            }
        }

        [Fact]
        public void SendOptions_ShowsTheServersEnforcedOptionsDisabled_AndRefusesALinkLifetimeBeyondTheServers()
        {
            using (var window = new MailWindow(_addin, OlBodyFormat.olFormatHTML))
            {
                PolicySettings server = ServerPolicy.Instance.Settings;
                server.ManageEmbeddedAttachments = true;
                server.PickupAuthentication = true;
                server.LinkExpirationEnabled = true;
                server.LinkExpiration = 1;
                server.LinkExpirationUnit = LINK_EXPIRATION_UNIT.WEEKS;

                Forms.Form form = window.Click();
                string error = null;
                _addin.OnUi(() =>
                {
                    Assert.False(Field<Forms.CheckBox>(form, "chbManageEmbeddedAttachments").Enabled);
                    Assert.False(Field<Forms.CheckBox>(form, "chbPickupAuthentication").Enabled);
                    Assert.False(Field<Forms.CheckBox>(form, "chbLinkExpiration").Enabled);
                    Assert.True(Field<Forms.CheckBox>(form, "chbReceiveDownloadNotification").Enabled);
                    Field<Forms.NumericUpDown>(form, "spLinkExpiration").Value = 2;
                    Field<Forms.ComboBox>(form, "cmbLinkExpiration").SelectedIndex = (int)LINK_EXPIRATION_UNIT.WEEKS;
                    Field<Forms.Button>(form, "btnOK").PerformClick();
                    error = ErrorText(form, "cmbLinkExpiration");
                });
                Assert.Equal("Links cannot last longer than the server allows: 1 Weeks.", error);
                Assert.Same(form, window.OpenForm());
                _addin.OnUi(() => Field<Forms.Button>(form, "btnCancel").PerformClick());
                WaitUntil(() => window.OpenForm() == null, "Send Options to close");
                Assert.Null(SendOptions.GetPackageSettingsForEmail(window.Email));
            }
        }

        [Fact]
        public void SendOptions_RefusesMismatchedPasswords()
        {
            using (var window = new MailWindow(_addin, OlBodyFormat.olFormatHTML))
            {
                Forms.Form form = window.Click();
                string error = null;
                _addin.OnUi(() =>
                {
                    Field<Forms.CheckBox>(form, "chbRequirePasswordForDownload").Checked = true;
                    Field<Forms.TextBox>(form, "tbPassword").Text = "open sesame";
                    Field<Forms.TextBox>(form, "tbPasswordConfirm").Text = "open sesam";
                    Field<Forms.Button>(form, "btnOK").PerformClick();
                    error = ErrorText(form, "tbPasswordConfirm");
                });
                Assert.Equal("The passwords do not match.", error);
                Assert.Same(form, window.OpenForm());
                _addin.OnUi(() => Field<Forms.Button>(form, "btnCancel").PerformClick());
                WaitUntil(() => window.OpenForm() == null, "Send Options to close");
            }
        }

        /// <summary>
        /// The server's policy changes while Send Options is open: the fetch that finds it shows the
        /// administrator's notice and closes the window, and meanwhile the UI thread still takes the
        /// user's policy, as its readers there do (the inspectors' update after a state change).
        /// </summary>
        [Fact]
        public void SendOptions_APolicyChangeWhileOpen_ShowsTheAdministratorsNotice_AndClosesTheWindow()
        {
            using (var window = new MailWindow(_addin, OlBodyFormat.olFormatHTML))
            {
                Forms.Form form = window.Click();
                lock (ServerPolicy.Instance)
                {
                    ServerPolicy.Instance.Settings.ReplyLinkEnforced = !ServerPolicy.Instance.Settings.ReplyLinkEnforced;
                }
                var fetch = new Thread(ServerPolicy.Instance.GetPolicyFromServer) { IsBackground = true };
                fetch.Start();
                Forms.Form notice = null;
                WaitUntil(() => (notice = window.OpenForm()) != form, "the administrator's notice");

                string text = null;
                _addin.OnUi(() =>
                {
                    lock (ClientPolicy.Instance)
                    {
                        text = (string)notice.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(notice);
                    }
                    notice.Controls.OfType<Forms.Button>().Single().PerformClick();
                });
                Assert.Equal("Your administrator has changed the policy. The options window closes now; open it again to see the new settings.", text);
                Assert.True(fetch.Join(Wait));
                WaitUntil(() => window.OpenForm() == null, "Send Options to close");
            }
        }

        [Fact]
        public void SendOptions_ForARichTextMail_ShowsTheFormatNoticeWithItsHelpPage()
        {
            using (var window = new MailWindow(_addin, OlBodyFormat.olFormatRichText))
            {
                Forms.Form form = window.Click();
                Assert.IsType<MessageBoxLink>(form);
                string[] texts = null;
                _addin.OnUi(() => texts = form.Controls.Cast<Forms.Control>().Select(c => c.Text).ToArray());
                Assert.Contains("Attachments cannot be sent as links from a Rich Text message. Please change the message format to HTML or plain text.", texts);
                Assert.True(File.Exists(HelpGuide.GetReference(HelpGuide.ARTICLE.CHANGING_THE_MESSAGE_FORMAT)));
                _addin.OnUi(() => form.Controls.OfType<Forms.Button>().Single().PerformClick());
                WaitUntil(() => window.OpenForm() == null, "the notice to close");
            }
        }

        /// <summary>
        /// The status window's view of one package, shown as the preprocessor and the recovery
        /// show it: recipients, subject, size, state and attempts, updated with the package.
        /// </summary>
        [Fact]
        public void Status_ShowsAViewPerPackage_WithItsStateAndAttempts()
        {
            Email email = _addin.NewEmail();
            _addin.OnUi(() =>
            {
                email.MailItem.Subject = "Quarterly report";
                email.MailItem.Recipients.Add("bob@example.org");
                DirectoryInfo folder = Workspace.Instance.CreatePackageFolder();
                var package = new Package(email, folder, new PackageSettings(), 1024)
                {
                    State = PACKAGE_STATE.TRANSFERRING_PACKAGE,
                    Size = 3 * 1024 * 1024,
                    UploadAttempts = 2
                };
                package.View.UpdateView();
                package.View.DisplayView(true);

                var view = Addin.PackageViewer.FindView(package);
                Assert.Equal(new[] { "bob@example.org", "Quarterly report", "3 MB", "Uploading", "2" },
                    new[] { "lblTo", "lblSubject", "lblSize", "lblStatus", "lblUploadAttempts" }.Select(n => view.Controls.Find(n, true).Single().Text));

                package.State = PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
                package.UploadAttempts = 5;
                package.View.UpdateView();
                Assert.Equal(new[] { "Upload failed", "5" }, new[] { "lblStatus", "lblUploadAttempts" }.Select(n => view.Controls.Find(n, true).Single().Text));

                package.View.DisplayView(false);
                Assert.Null(Addin.PackageViewer.FindView(package));
                package.View.DisposeView();
                folder.Delete(true);
            });
        }

        /// <summary>
        /// The text of the error icon a window's ErrorProvider shows beside a field.
        /// </summary>
        private static string ErrorText(Forms.Form pForm, string pField)
        {
            var provider = (Forms.ErrorProvider)pForm.GetType().GetField("errorProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pForm);
            return provider.GetError(Field<Forms.Control>(pForm, pField));
        }

        /// <summary>
        /// A new mail's window in the running add-in, reconnected to an upload server stand-in.
        /// </summary>
        private sealed class MailWindow : IDisposable
        {
            private readonly AddinFixture _addin;
            private readonly UploadServiceTests.UploadServer _server = new UploadServiceTests.UploadServer("8.0");
            private readonly object[] _connection;
            private readonly ADDIN_STATE _state;
            private readonly ButtonControl _sendOptions;
            private readonly InspectorWindow _inspector;

            public readonly Email Email;

            public MailWindow(AddinFixture pAddin, OlBodyFormat pFormat)
            {
                _addin = pAddin;
                AddinSettings settings = AddinSettings.Instance;
                InspectorWindow inspector = null;
                object[] connection = null;
                _addin.OnUi(() =>
                {
                    lock (settings)
                    {
                        connection = new object[] { settings.Host, settings.Port, settings.LoginType, settings.Username, settings.Password };
                        settings.Host = "localhost";
                        settings.Port = _server.Port;
                        settings.LoginType = LOGIN_TYPE.MANUAL;
                        settings.Username = Encryption.Protect("alice");
                        settings.Password = Encryption.Protect("secret");
                    }
                    var mail = (MailItem)_addin.Outlook.CreateItem(OlItemType.olMailItem);
                    mail.BodyFormat = pFormat;
                    mail.Subject = "Quarterly report";
                    mail.Recipients.Add("bob@example.org");
                    mail.Display(false);
                    inspector = (InspectorWindow)_addin.Outlook.ActiveInspector();
                });
                _inspector = inspector;
                _connection = connection;
                Email = new Email(_inspector.Mail);
                _sendOptions = ((CommandBarList)_inspector.CommandBars).Bars.Where(b => !b.BuiltIn)
                    .SelectMany(b => b.ControlList.Items).OfType<ButtonControl>().Single(c => c.Caption == "Send Options");
                // Without a licence, as the running program is, the add-in disables the button.
                _state = AddinState.Instance.State | ADDIN_STATE.LICENSE_UNAVAILABLE;
                ChangeState(_state);
                Assert.False(_sendOptions.Enabled);

                ChangeState(ADDIN_STATE.NONE);
                Assert.True(_sendOptions.Enabled);
            }

            /// <summary>
            /// Sets the add-in's state and runs the add-in's own handler of the change, waiting for
            /// it, so that its reconnect, policy fetch and button update are done on return and
            /// none is left to come later; meanwhile its handler is off, so that the changes the
            /// handler makes start no others.
            /// </summary>
            private void ChangeState(ADDIN_STATE pState)
            {
                object handler = ComposeWindowTests.StateChangedField.GetValue(AddinState.Instance);
                ComposeWindowTests.StateChangedField.SetValue(AddinState.Instance, null);
                try
                {
                    AddinState.Instance.State = pState;
                    Task handled = Task.Run(() => typeof(Addin).GetMethod("AddinStateChangedAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_addin.Addin, null));
                    Assert.True(handled.Wait(Wait), "the add-in's handler of its state did not end within a minute");
                }
                finally
                {
                    ComposeWindowTests.StateChangedField.SetValue(AddinState.Instance, handler);
                }
            }

            /// <summary>
            /// Clicks Send Options; the window it opens (modal, on the add-in's UI thread).
            /// </summary>
            public Forms.Form Click()
            {
                Addin.SyncContext.Post(_ => _sendOptions.Execute(), null);
                Forms.Form form = null;
                WaitUntil(() => (form = OpenForm()) != null, "a window to open");
                return form;
            }

            public Forms.Form OpenForm()
            {
                Forms.Form form = null;
                _addin.OnUi(() => form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Visible));
                return form;
            }

            /// <summary>
            /// The state goes back disconnected, so that nothing calls the server after it stops;
            /// the add-in has taken it in once the button is disabled again.
            /// </summary>
            public void Dispose()
            {
                ChangeState(_state | ADDIN_STATE.DISCONNECTED);
                Assert.False(_sendOptions.Enabled);
                AddinSettings settings = AddinSettings.Instance;
                _addin.OnUi(() =>
                {
                    _inspector.CloseWindow();
                    lock (settings)
                    {
                        settings.Host = (string)_connection[0];
                        settings.Port = (int)_connection[1];
                        settings.LoginType = (LOGIN_TYPE)_connection[2];
                        settings.Username = (string)_connection[3];
                        settings.Password = (string)_connection[4];
                    }
                });
                _server.Dispose();
            }
        }
    }
}
