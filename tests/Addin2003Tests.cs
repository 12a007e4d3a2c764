using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 2003 add-in (003) started as the README starts it: the Outlook stand-in at version 11
    /// loads MailExpressOutlook2003Addin.dll from its build folder, and a user types commands,
    /// against the upload server stand-in.
    /// </summary>
    public sealed class Addin2003Tests : AddinWindowsTests
    {
        public Addin2003Tests()
            : base("003_MailExpressOutlook2003Addin", "MailExpressOutlook2003Addin", 11)
        {
        }

        protected override string[] WindowButtons
        {
            get { return new[] { "Configuration...", "Options...", "About", "Help Guide", "Knowledge Base", "Show Developer Tools" }; }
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
                using (var outlook = StartOutlook())
                {
                    List<string> toolbar = outlook.Command("buttons");
                    Assert.Contains(toolbar, l => l.Contains(" type=popup visible=True ") && l.EndsWith(" label=Attachment Links"));
                    Assert.Contains(toolbar, l => l.Contains(" type=button visible=True ") && l.EndsWith(" label=Show Status"));

                    outlook.Configure("Configuration...", server.Port, log);

                    outlook.Quit();
                    ExpectLog(log, " INFO  SharedAddin - Addin shut down");
                }

                // Second start: the first ping reaches the upload server, which has no licence to
                // give; the add-in stays disabled and sends the mail as it is.
                using (var outlook = StartOutlook())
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

        /// <summary>
        /// The mistakes General Configuration checks (the window is the same on both hosts): an
        /// empty server name, a port out of range, a server name that forms no address.
        /// </summary>
        [Fact]
        public void GeneralConfiguration_HarmlessMistakes_ShowTheCodesOwnMessages()
        {
            using (var outlook = StartOutlook())
            {
                outlook.Type("click Configuration...");
                outlook.Poll("forms", l => l.EndsWith(" caption=General Configuration"));
                outlook.Command("fill tbServerHost");
                outlook.Command("fill spPort 70000");
                outlook.Command("press OK");
                List<string> form = outlook.Poll("forms", l => l == "error form=1 name=tbServerHost text=Enter the name of the server.");
                Assert.Contains("field form=1 enabled=True name=spPort value=65535", form);

                outlook.Command("fill tbServerHost bad host");
                outlook.Command("press Test Connection");
                outlook.Poll("forms", l => l == "text form=2 The server name and port do not form a valid address.");
                outlook.Command("press OK");
                outlook.Command("press Cancel");
                outlook.Expect(l => l == "ok click");
                outlook.Quit();
            }
        }
    }
}
