using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 2010 add-in (005 with 001) when its upload server stand-in has stopped: what the policy
    /// says for a server that cannot be reached (keep the mail queued, send it as it is, or ask the
    /// user), and its check of the folder monitors at start (MonitorValidator).
    /// </summary>
    [Collection(AddinCollection.Name)]
    public sealed class ServerUnavailableTests : HostedAddinTests
    {
        /// <summary>
        /// The server's policy (its shipped one says Queue) keeps the mail in the Outbox; once the
        /// server is back, recovery sends it with its links.
        /// </summary>
        [Fact]
        public void ServerStopped_Queue_KeepsTheMailUntilTheServerIsBack()
        {
            string file = NewFile("report.pdf", SEGMENT_SIZE);

            using (var stopped = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = Start(14, stopped);
                host.Addin.BehindLicenceCheck();
                stopped.Dispose();

                host.Addin.Send("bob@example.org", "Report", file);
                host.ExpectLog(" was pinged and received response Communication error");
                Assert.Equal("Report", host.Addin.Folder(OlDefaultFolders.olFolderOutbox).Single().Subject);
                Assert.Empty(host.Addin.Deliveries());

                using (var server = new UploadServiceTests.UploadServer(stopped.Port, "8.0"))
                {
                    host.Addin.BehindLicenceCheck();
                    Mail sent = host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Report");
                    Assert.Contains(">report.pdf</a>", sent.Body);
                    Assert.Equal(new[] { Digest(file) }, Stored(server).Select(Digest));
                }
            }
        }

        /// <summary>
        /// With no behaviour in the server's policy the user is asked: No sends the mail as it is,
        /// and with "Do not ask me again" ticked, the next mail goes the same way unasked.
        /// </summary>
        [Fact]
        public void ServerStopped_Prompt_AsksTheUser_WhoSendsTheMailAsItIs()
        {
            string file = NewFile("report.pdf", SEGMENT_SIZE);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                File.WriteAllText(Path.Combine(server.Folder, "policy.xml"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "policy.xml"))
                    .Replace("<whenDisconnected>Queue<", "<whenDisconnected>Unset<"));
                Host host = Start(14, server);
                host.Addin.BehindLicenceCheck();
                server.Dispose();

                host.Addin.Send("bob@example.org", "Report", file);
                host.Addin.Press("Do not ask me again");
                Assert.Contains("text The upload server cannot be reached. Do you want to keep the message in the Outbox until it can be sent with links? " +
                                "Choose No to send it now with its attachments.", host.Addin.Windows());
                host.Addin.Press("No");
                Assert.Equal("report.pdf", host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Report").Attachments.Single().Key);
                Assert.Contains("merged unavailable=SEND", host.Addin.Policy());

                host.Addin.Send("bob@example.org", "Again", file);
                Assert.Equal("report.pdf", host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Again").Attachments.Single().Key);
                Assert.DoesNotContain("window Server unavailable", host.Addin.Windows());
            }
        }

        [Fact]
        public void MonitorValidator_AcceptsTheMonitorsTheAddinMade_AndNotAStoreWithoutItsOutboxMonitor()
        {
            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = Start(14, server);
                Assert.Equal(new[] { true, false }, host.Addin.ValidateMonitors());
                Assert.DoesNotContain("IMPROPER_INITIALIZATION", host.Addin.State);
            }
        }
    }
}
