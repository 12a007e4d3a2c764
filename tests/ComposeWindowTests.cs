using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using OutlookHost;
using SharedAddin;
using SharedAddin.Entity;
using SharedAddin.GUI;
using SharedAddin.GUI.Forms;
using SharedAddin.Processors;
using SharedAddin.Settings;
using SharedRibbonInterface;
using Xunit;
using Forms = System.Windows.Forms;
using Strings = SharedAddin.Resources;

namespace Tests
{
    /// <summary>
    /// The compose window's jobs whose controls the licence refusal disables, in the add-in running
    /// in this process (the Outlook 2003 build of AddinFixture): each test begins behind the check by
    /// its own call, clearing AddinState's flags after taking off the add-in's own handler of state
    /// changes, which would ask the absent server again and set them back. The 2003 inspector
    /// command bar is clicked as the Outlook stand-in clicks it; the compose ribbon of Outlook 2007
    /// and later (008) is shown and clicked by the stand-in's own ribbon host. Dialogs are answered
    /// on the add-in's UI thread as a user answers them.
    /// </summary>
    [Collection(AddinCollection.Name)]
    public sealed class ComposeWindowTests : IDisposable
    {
        private const string COMPOSE = "Microsoft.Outlook.Mail.Compose";
        internal static readonly FieldInfo StateChangedField = typeof(AddinState).GetField("StateChanged", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly AddinFixture _addin;
        private readonly object _stateChanged;
        private readonly string _folder;

        public ComposeWindowTests(AddinFixture pAddin)
        {
            _addin = pAddin;
            _stateChanged = StateChangedField.GetValue(AddinState.Instance);
            StateChangedField.SetValue(AddinState.Instance, null);
            AddinState.Instance.State = ADDIN_STATE.NONE;
            _folder = Path.Combine(_addin.Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _addin.OnUi(() =>
            {
                foreach (var form in Forms.Application.OpenForms.Cast<Forms.Form>().Where(f => f.Visible).ToList())
                {
                    form.Close();
                }
                while (_addin.Outlook.ActiveInspector() != null)
                {
                    ((InspectorWindow)_addin.Outlook.ActiveInspector()).CloseWindow();
                }
            });
            AddinState.Instance.State = ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY;
            StateChangedField.SetValue(AddinState.Instance, _stateChanged);
        }

        #region Helpers

        private string NewFile(string pName, int pSize)
        {
            var path = Path.Combine(_folder, pName);
            File.WriteAllText(path, new string('x', pSize));
            return path;
        }

        /// <summary>
        /// A new mail in its compose window, which the add-in wraps as it opens.
        /// </summary>
        private Mail Compose()
        {
            Mail mail = null;
            _addin.OnUi(() =>
            {
                mail = (Mail)_addin.Outlook.CreateItem(OlItemType.olMailItem);
                mail.Display(false);
            });
            return mail;
        }

        /// <summary>
        /// The control of that caption on the add-in's toolbar in pBars.
        /// </summary>
        private static T BarControl<T>(Microsoft.Office.Core.CommandBars pBars, string pCaption) where T : BarControl
        {
            var controls = ((CommandBarList)pBars).Bars.Where(b => !b.BuiltIn && b.Visible && b.Enabled).SelectMany(b => All(b.ControlList));
            var control = controls.OfType<T>().Single(c => c.Caption.Replace("&", string.Empty) == pCaption);
            Assert.True(control.Visible && control.Enabled, pCaption + " is hidden or disabled");
            return control;
        }

        private static IEnumerable<BarControl> All(ControlList pControls)
        {
            return pControls.Items.SelectMany(c => new[] { c }.Concat(c is PopupControl ? All(((PopupControl)c).ControlList) : new BarControl[0]));
        }

        /// <summary>
        /// The compose ribbon (008), loaded by the stand-in's ribbon host as Outlook 2010 loads it.
        /// </summary>
        private RibbonHost ComposeRibbon()
        {
            RibbonHost ribbon = null;
            _addin.OnUi(() =>
            {
                var extensibility = new InspectorRibbon();
                extensibility.Initialize(_addin.Outlook);
                ribbon = new RibbonHost(extensibility, pLine => { });
                ribbon.Load(COMPOSE);
            });
            return ribbon;
        }

        private Pending ClickRibbon(RibbonHost pRibbon, Mail pMail, string pId)
        {
            WindowControl control = null;
            _addin.OnUi(() => control = pRibbon.Controls(COMPOSE, pMail.Window).Single(c => c.Id == pId));
            Assert.True(control.Visible && control.Enabled, pId + " is hidden or disabled");
            return Start(control.Click);
        }

        /// <summary>
        /// Starts pAction on the add-in's UI thread without waiting for it, as a click that opens a
        /// modal window does; Finished waits for it.
        /// </summary>
        private Pending Start(Action pAction)
        {
            var pending = new Pending();
            Addin.SyncContext.Post(_ =>
            {
                try
                {
                    pAction();
                }
                catch (Exception e)
                {
                    pending.Error = e;
                }
                pending.Done.Set();
            }, null);
            return pending;
        }

        private sealed class Pending
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public Exception Error;
        }

        private static void Finished(Pending pPending)
        {
            Assert.True(pPending.Done.WaitOne(Wait), "the action did not end within a minute");
            if (pPending.Error != null)
            {
                throw new Exception("the action failed", pPending.Error);
            }
        }

        /// <summary>
        /// Waits for the add-in's window of that caption, types pFileName into its file name box (a
        /// file chooser's) if given, and presses the button of that text.
        /// </summary>
        private void Answer(string pCaption, string pButton, string pFileName = null)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (true)
            {
                var answered = false;
                _addin.OnUi(() =>
                {
                    var form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Visible && f.Text == pCaption);
                    if (form == null)
                    {
                        return;
                    }
                    if (pFileName != null)
                    {
                        Children<Forms.ComboBox>(form).First(c => c.GetType() == typeof(Forms.ComboBox) && c.DropDownStyle == Forms.ComboBoxStyle.DropDown).Text = pFileName;
                    }
                    // Posted, so that a window the press opens does not hold this call.
                    form.BeginInvoke((Forms.MethodInvoker)Children<Forms.Button>(form).First(b => b.Visible && b.Text.Replace("&", string.Empty) == pButton).PerformClick);
                    answered = true;
                });
                if (answered)
                {
                    return;
                }
                Assert.True(DateTime.UtcNow < deadline, "no window " + pCaption + " within a minute");
                Thread.Sleep(200);
            }
        }

        private static IEnumerable<T> Children<T>(Forms.Control pParent) where T : Forms.Control
        {
            return pParent.Controls.Cast<Forms.Control>().SelectMany(c => (c is T ? new[] { (T)c } : new T[0]).Concat(Children<T>(c)));
        }

        private static string[] AttachmentNames(Mail pMail)
        {
            return pMail.Attachments.Cast<Attachment>().Select(a => a.DisplayName).ToArray();
        }

        private string SavedText(Attachment pAttachment, Encoding pEncoding)
        {
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N"));
            pAttachment.SaveAsFile(path);
            return File.ReadAllText(path, pEncoding);
        }

        private static PackageSettings Settings(Mail pMail)
        {
            return SendOptions.GetPackageSettingsForEmail(new Email(pMail));
        }

        #endregion

        [Fact]
        public void AttachFile_AttachesSurrogatesHoldingThePaths_AndTheBuiltInAttachSwitchesToThemPastTheMessageSize()
        {
            var report = NewFile("report.txt", 20);
            var large = NewFile("large.txt", 100 * 1024);
            lock (ServerPolicy.Instance)
            {
                ServerPolicy.Instance.Settings.MaxMessageSizeEnabled = true;
                ServerPolicy.Instance.Settings.MaxMessageSize = 550 * 1024;
            }
            // The folder the file chooser opens in, remembered from an earlier attach.
            lock (AddinSettings.Instance)
            {
                AddinSettings.Instance.AttachFileDirPath = _addin.Folder;
            }

            // The 2003 compose window's Attach File button: the file chooser, then a surrogate.
            Mail mail = Compose();
            var attachFile = BarControl<ButtonControl>(mail.Window.CommandBars, Strings.GUI.CommandBars.InspectorCommandBar.ButtonAttachFileCaption);
            var done = Start(attachFile.Execute);
            Answer("Open", "Open", report);
            Finished(done);
            Assert.Equal(new[] { "report.txt.mailexpress" }, AttachmentNames(mail));
            Assert.Equal(report, SavedText(mail.Attachments[1], Encoding.Unicode));
            Assert.Equal(_folder, AddinSettings.Instance.AttachFileDirPath);

            // Outlook's own Attach File, repurposed by the compose ribbon: a file that keeps the
            // projected message (its size, the file and room for a surrogate in each free slot)
            // within the server's size is attached itself, a larger one as a surrogate.
            Mail other = Compose();
            RibbonHost ribbon = ComposeRibbon();
            done = Start(() => ribbon.RunCommand(COMPOSE, "AttachFile", other.Window));
            Answer("Open", "Open", report);
            Finished(done);
            done = Start(() => ribbon.RunCommand(COMPOSE, "AttachFile", other.Window));
            Answer("Open", "Open", large);
            Finished(done);
            Assert.Equal(new[] { "report.txt", "large.txt.mailexpress" }, AttachmentNames(other));
        }

        [Fact]
        public void AddingAttachments_PastOneHundred_DeletesTheExtraOnesAfterOneWarning()
        {
            Mail mail = Compose();
            var file = NewFile("page.txt", 5);
            Finished(Start(() =>
            {
                for (var i = 0; i < AddinSettings.MaxAttachmentsPerEmail; i++)
                {
                    mail.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                }
            }));

            var done = Start(() =>
            {
                mail.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                mail.Attachments.Add(file, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
            });
            Answer(Strings.GUI.InspectorButtons.MaxAttachmentsExceededCaption, "OK");
            Finished(done);
            Assert.Equal(AddinSettings.MaxAttachmentsPerEmail, mail.Attachments.Count);
        }

        [Fact]
        public void UnsafeAttachment_FoundByOutlook2003sTestMail_IsRenamedOnOk_AndDeletedOnCancel()
        {
            var program = NewFile("setup.exe", 10);

            // Outlook 2003 strips the test mail's .exe in Deleted Items: the add-in asks, and OK
            // renames the file so that it reaches its recipients.
            Mail mail = Compose();
            var done = Start(() => mail.Attachments.Add(program, OlAttachmentType.olByValue, Type.Missing, Type.Missing));
            Answer(Strings.Entity.EmailEditor.RenamingUnsafeAttachmentCaption, "OK");
            Finished(done);
            Assert.Equal(new[] { "setup.exe.renameme" }, AttachmentNames(mail));
            Assert.Equal(new string('x', 10), SavedText(mail.Attachments[1], Encoding.ASCII));
            Assert.Equal(0, _addin.Outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems).Items.Count);

            // Cancel removes it.
            Mail other = Compose();
            done = Start(() => other.Attachments.Add(program, OlAttachmentType.olByValue, Type.Missing, Type.Missing));
            Answer(Strings.Entity.EmailEditor.RenamingUnsafeAttachmentCaption, "Cancel");
            Finished(done);
            Assert.Empty(AttachmentNames(other));
        }

        [Fact]
        public void ReplyLinkAndSendSecure_AreKeptInTheMailsPackageSettings_AndRefusedForRichText()
        {
            lock (ServerPolicy.Instance)
            {
                ServerPolicy.Instance.Settings.ReplyLinkEnabled = true;
                ServerPolicy.Instance.Settings.ReplyLinkEnforced = false;
            }

            // The compose ribbon's reply link "always", then the 2003 command bar's list.
            Mail mail = Compose();
            RibbonHost ribbon = ComposeRibbon();
            Finished(ClickRibbon(ribbon, mail, "chbIncludeReplyLinkAlways"));
            Assert.Equal(REPLY_LINK_INCLUDED.ALWAYS, Settings(mail).ReplyLinkIncluded);
            var replyLink = BarControl<ComboBoxControl>(mail.Window.CommandBars, Strings.GUI.CommandBars.InspectorCommandBar.ComboBoxIncludeReplyLinkCaption);
            Finished(Start(() => replyLink.Choose((int)REPLY_LINK_INCLUDED.WHEN_MANAGED)));
            Assert.Equal(REPLY_LINK_INCLUDED.WHEN_MANAGED, Settings(mail).ReplyLinkIncluded);

            // The compose ribbon's send secure toggle: on, then off.
            Finished(ClickRibbon(ribbon, mail, "toggleBtnSendSecure"));
            Assert.Equal(SEND_SECURE.YES, Settings(mail).IsSecureMessage);
            Finished(ClickRibbon(ribbon, mail, "toggleBtnSendSecure"));
            Assert.Equal(SEND_SECURE.NO, Settings(mail).IsSecureMessage);

            // A rich-text mail gets the box that asks for another format instead.
            mail.BodyFormat = OlBodyFormat.olFormatRichText;
            var done = Start(() => replyLink.Choose((int)REPLY_LINK_INCLUDED.ALWAYS));
            Answer(Strings.Processors.Preprocessor.MessageInRichTextCaption, "OK");
            Finished(done);
            done = ClickRibbon(ribbon, mail, "toggleBtnSendSecure");
            Answer(Strings.Processors.Preprocessor.MessageInRichTextCaption, "OK");
            Finished(done);
            Assert.Equal(REPLY_LINK_INCLUDED.WHEN_MANAGED, Settings(mail).ReplyLinkIncluded);
            Assert.Equal(SEND_SECURE.NO, Settings(mail).IsSecureMessage);
        }

        [Fact]
        public void SendInvitation_OpensAMailWithTheSampleInvitationInOfficesLanguage_MarkedAsAnAccountInvitation()
        {
            lock (ServerPolicy.Instance)
            {
                ServerPolicy.Instance.Settings.AccountInvitesEnabled = true;
                ServerPolicy.Instance.Settings.DefaultLanguage = "en_US";
                ServerPolicy.Instance.Settings.SampleInvitations = new[]
                {
                    new SampleInvitation("<p>Join us</p>", "Join us", "An invitation", "en_US"),
                    new SampleInvitation("<p>Rejoignez-nous</p>", "Rejoignez-nous", "Une invitation", "fr_FR")
                };
            }

            // The 2003 toolbar's popup, built as the add-in's start-up builds it.
            PrimaryCommandBar toolbar = null;
            _addin.OnUi(() =>
            {
                _addin.Outlook.LanguageID = 1036;
                toolbar = EntityFactory.PrimaryCommandBar();
                toolbar.UpdateControlState();
            });
            try
            {
                var sendInvitation = BarControl<ButtonControl>(_addin.Outlook.Explorer.CommandBars, Strings.GUI.CommandBars.PrimaryCommandBarPopup.ButtonSendInviteCaption);
                Finished(Start(sendInvitation.Execute));

                var invitation = ((InspectorWindow)_addin.Outlook.ActiveInspector()).Mail;
                Assert.Equal("Une invitation", invitation.Subject);
                Assert.Contains("<p>Rejoignez-nous</p>", invitation.HTMLBody);
                Assert.True(Settings(invitation).AccountInvitation);
            }
            finally
            {
                _addin.OnUi(() =>
                {
                    toolbar.Remove();
                    _addin.Outlook.LanguageID = 1033;
                });
            }
        }

        [Fact]
        public void Language_TheUiFollowsOffice_ThePackageTakesDetectionThenSendOptionsThenTheSettingThenOffice()
        {
            Mail mail = Compose();
            var email = new Email(mail);
            Preprocessor preprocessor = null;
            PackageSettings settings = null;
            try
            {
                _addin.OnUi(() =>
                {
                    _addin.Outlook.LanguageID = 1031;
                    Addin.SetAssembliesResourcesLanguage(new[] { "SharedAddin.dll" }, _addin.Outlook);
                    preprocessor = new Preprocessor(null);
                });
                Assert.Equal("de-DE", Strings.GUI.InspectorButtons.Culture.Name);
                Assert.Equal("de-DE", Strings.Addin.Culture.Name);

                lock (AddinSettings.Instance)
                {
                    AddinSettings.Instance.Language = string.Empty;
                }
                preprocessor.GetPackageSettings(email, out settings);
                Assert.Equal("de-DE", settings.Language);

                lock (AddinSettings.Instance)
                {
                    AddinSettings.Instance.Language = "it-IT";
                }
                preprocessor.GetPackageSettings(email, out settings);
                Assert.Equal("it-IT", settings.Language);

                SendOptions.UpdatePackageSettingsForEmail(email, new PackageSettings { Language = "es-ES" });
                preprocessor.GetPackageSettings(email, out settings);
                Assert.Equal("es-ES", settings.Language);

                // What the send handler stores when it detects the body's language.
                email.Properties.CreateProperty(Properties.DetectedLanguage, "fr-FR");
                preprocessor.GetPackageSettings(email, out settings);
                Assert.Equal("fr-FR", settings.Language);
            }
            finally
            {
                if (preprocessor != null)
                {
                    preprocessor.Dispose();
                }
                lock (AddinSettings.Instance)
                {
                    AddinSettings.Instance.Language = string.Empty;
                }
                _addin.OnUi(() =>
                {
                    _addin.Outlook.LanguageID = 1033;
                    Addin.SetAssembliesResourcesLanguage(new[] { "SharedAddin.dll" }, _addin.Outlook);
                });
            }
        }
    }
}

namespace Tests
{
    /// <summary>
    /// The compose window's jobs that the 2010 add-in (005 with 008) does while it is disabled, in
    /// the Outlook stand-in at version 14: no upload server is running, so the add-in stays
    /// disconnected and disabled, as it does without a licence. Its log folder and language
    /// detection are set in its registry settings before it starts, as an administrator sets them.
    /// </summary>
    [Collection(Outlook2010)]
    public sealed class ComposeWindow2010Tests : AddinInOutlookTests
    {
        private readonly string _log;

        public ComposeWindow2010Tests()
            : base("005_MailExpressOutlook2010Addin", "MailExpressOutlook2010Addin", 14)
        {
            _log = Path.Combine(_home, "log");
            Directory.CreateDirectory(_log);
        }

        /// <summary>
        /// Writes the add-in's registry settings where Mono's registry under the Outlook stand-in's
        /// home folder keeps them.
        /// </summary>
        private void SetRegistry(bool pAutoDetectLanguage)
        {
            var key = Path.Combine(new[] { _home, ".mono", "registry", "CurrentUser" }.Concat(AddinSettings.RegistrySettingsKey.ToLowerInvariant().Split('\\')).ToArray());
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), string.Format(
                "<values>\n<value name=\"LogFileLocation\" type=\"string\">{0}</value>\n<value name=\"AutoDetectLanguage\" type=\"int\">{1}</value>\n</values>\n",
                _log, pAutoDetectLanguage ? 1 : 0));
        }

        private string NewFile(string pName)
        {
            var path = Path.Combine(_home, pName);
            File.WriteAllText(path, "quarterly figures");
            return path;
        }

        [Fact]
        public void BuiltInAttachFile_AttachesTheChosenFile_StopsPastOneHundred_AndASurrogateOpensTheLocalFile()
        {
            SetRegistry(false);
            var report = NewFile("report.txt");
            // A surrogate as the add-in writes one: the original's path in UTF-16.
            var surrogate = Path.Combine(_home, "report.txt.mailexpress");
            File.WriteAllText(surrogate, report, new UnicodeEncoding(false, false));

            using (var outlook = StartOutlook())
            {
                outlook.Command("new");
                outlook.Type("attachfile");
                outlook.Poll("forms", l => l.EndsWith(" caption=Open"));
                outlook.Command("fill ComboBox#2 " + report);
                outlook.Command("press Open");
                outlook.Expect(l => l == "ok attachfile");
                Assert.Contains(outlook.Command("show Drafts 1"), l => l.StartsWith("attachment 1 ") && l.EndsWith(" name=report.txt"));

                // Opening the surrogate: the add-in cancels Outlook's read once it has started the
                // program for the local file; none can be started here, which its log tells.
                outlook.Command("attach " + surrogate);
                Assert.Contains("read report.txt.mailexpress", outlook.Command("attachment 2"));
                ExpectLog(_log, " - Launching attachment report.txt.mailexpress");

                for (var i = 3; i <= AddinSettings.MaxAttachmentsPerEmail; i++)
                {
                    outlook.Command("attach " + report);
                }
                outlook.Type("attachfile");
                outlook.Poll("forms", l => l.EndsWith(" caption=Open"));
                outlook.Command("fill ComboBox#2 " + report);
                outlook.Command("press Open");
                outlook.Poll("forms", l => l.EndsWith(" caption=" + SharedAddin.Resources.GUI.InspectorButtons.MaxAttachmentsExceededCaption));
                outlook.Command("press OK");
                outlook.Expect(l => l == "ok attachfile");
                Assert.StartsWith("item 1 attachments=100 ", outlook.Command("list Drafts").First(l => l.StartsWith("item 1 ")));
                outlook.Quit();
            }
        }

        [Fact]
        public void HideAttachmentLinks_HidesTheTabAndTheComposeGroup_AndIsKeptInSettingsConfig()
        {
            using (var outlook = StartOutlook())
            {
                outlook.Command("click btnDisplayUserInterface");
                List<string> explorer = outlook.Command("buttons");
                Assert.Contains(explorer, l => l.StartsWith("control id=tabMailExpress ") && l.Contains(" visible=False "));
                Assert.Contains("control id=btnDisplayUserInterface type=toggleButton visible=True enabled=True pressed=False label=Show Attachment Links", explorer);
                outlook.Command("new");
                Assert.Contains(outlook.Command("buttons"), l => l.StartsWith("control id=inspectorGroup ") && l.Contains(" visible=False "));
                outlook.Quit();
            }
            Assert.Contains("<PrimaryToolbarVisible>false</PrimaryToolbarVisible>", File.ReadAllText(Path.Combine(_addinFolder, "settings.config")));

            using (var outlook = StartOutlook())
            {
                Assert.Contains(outlook.Command("buttons"), l => l.StartsWith("control id=tabMailExpress ") && l.Contains(" visible=False "));
                outlook.Quit();
            }
        }

        [Fact]
        public void Language_DetectedInTheBodyAtSend_IsThePackagesLanguage()
        {
            SetRegistry(true);
            using (var outlook = StartOutlook())
            {
                outlook.Command("new");
                outlook.Command("to bob@example.org");
                outlook.Command("subject Zahlen");
                outlook.Command("body Bitte sende mir die Zahlen. Ich habe das nicht und sie ist mit der Post unterwegs.");
                outlook.Command("send");
                ExpectLog(_log, " - Language detected German (Germany) [de-DE]");
                ExpectLog(_log, " - Detected language");
                outlook.Quit();
            }
        }
    }

    /// <summary>
    /// Showing or hiding the 2003 add-in (003): Outlook 2003's own toolbar menu, in the Outlook
    /// stand-in at version 11.
    /// </summary>
    [Collection(Outlook2003)]
    public sealed class ComposeWindow2003Tests : AddinInOutlookTests
    {
        public ComposeWindow2003Tests()
            : base("003_MailExpressOutlook2003Addin", "MailExpressOutlook2003Addin", 11)
        {
        }

        [Fact]
        public void HidingTheToolbar_HidesTheComposeWindowsBar_AndIsKeptInSettingsConfig()
        {
            var toolbar = SharedAddin.Resources.GUI.CommandBars.PrimaryCommandBar.CommandBarPrimaryName;
            using (var outlook = StartOutlook())
            {
                outlook.Command("toolbar " + toolbar);
                outlook.Command("new");
                Assert.All(outlook.Command("buttons").Where(l => l.StartsWith("control ")), l => Assert.Contains(" visible=False ", l));
                outlook.Quit();
            }
            Assert.Contains("<PrimaryToolbarVisible>false</PrimaryToolbarVisible>", File.ReadAllText(Path.Combine(_addinFolder, "settings.config")));

            using (var outlook = StartOutlook())
            {
                Assert.All(outlook.Command("buttons").Where(l => l.StartsWith("control ")), l => Assert.Contains(" visible=False ", l));
                outlook.Quit();
            }
        }
    }
}
