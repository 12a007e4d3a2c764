using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 2010 add-in (005 with 008) started as the README starts it: the Outlook stand-in at
    /// version 14 loads MailExpressOutlook2010Addin.dll from its build folder, takes its ribbon and
    /// calls its callbacks, and a user types commands, against the upload server stand-in.
    /// </summary>
    public sealed class Addin2010Tests : AddinWindowsTests
    {
        public Addin2010Tests()
            : base("005_MailExpressOutlook2010Addin", "MailExpressOutlook2010Addin", 14)
        {
        }

        protected override string[] WindowButtons
        {
            get { return new[] { "btnGeneralConfiguration", "btnMessageOptions", "btnAbout", "btnHelpGuide", "btnKnowledgebase", "btnDeveloperTools" }; }
        }

        [Fact]
        public void Start_ShowsBothRibbons_HoldsTheLicenceState_OpensTheStatusPane_AndShutsDownAtQuit()
        {
            var log = Path.Combine(_home, "log");

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            using (var outlook = StartOutlook())
            {
                // The explorer's ribbon: the add-in's tab with its groups and buttons, and on the
                // View tab the toggle that hides the add-in.
                List<string> explorer = outlook.Command("buttons");
                Assert.Contains("control id=tabMailExpress type=tab visible=True enabled=True label=Attachment Links", explorer);
                foreach (var label in new[] { "Settings", "Configuration", "Options", "Status", "Help", "Help Guide", "Knowledge Base", "About" })
                {
                    Assert.Contains(explorer, l => l.Contains(" visible=True enabled=True ") && l.EndsWith(" label=" + label));
                }
                Assert.Contains("control id=btnDisplayUserInterface type=toggleButton visible=True enabled=True pressed=True label=Hide Attachment Links", explorer);
                Assert.Contains(explorer, l => l.StartsWith("control id=groupError ") && l.Contains(" visible=False "));

                outlook.Configure("btnGeneralConfiguration", server.Port, log);

                // The status button opens the task pane, which shows that the server has no
                // licence to give.
                outlook.Command("click btnStatus");
                outlook.Poll("forms", l => l.StartsWith("text form=") && l.EndsWith(" No client licence is available from the server."));
                Assert.Contains(outlook.Command("buttons"), l => l.StartsWith("control id=btnStatus ") && l.Contains(" pressed=True "));

                // A compose window's ribbon: the add-in's group, disabled without a licence; the
                // server's policy leaves the reply link to the user.
                outlook.Command("new");
                List<string> compose = outlook.Poll("buttons", l => l.StartsWith("control id=splitButtonIncludeReplyLink ") && l.Contains(" visible=True "));
                Assert.Contains("control id=inspectorGroup type=group visible=True enabled=True label=Attachment Links", compose);
                Assert.Contains("control id=btnAttachFile type=button visible=True enabled=False label=Attach Files", compose);
                Assert.Contains("control id=btnSendOptions type=button visible=True enabled=False label=Send Options", compose);
                Assert.Contains("control id=toggleBtnSendSecure type=toggleButton visible=True enabled=False pressed=False label=Send as Links", compose);
                Assert.Contains("control id=toggleBtnIncludeReplyLink type=toggleButton visible=True enabled=False pressed=False label=Insert Reply Link", compose);
                Assert.Contains("control id=chbIncludeReplyLinkWhenManaged type=checkBox visible=True enabled=False pressed=False label=When Sent as Links", compose);
                outlook.Command("close");

                outlook.Quit();
                ExpectLog(log, " INFO  SharedAddin - Addin shut down");
            }
        }
    }
}
