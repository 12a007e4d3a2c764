using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Settings;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in's core job as the 2003 add-in (003) and the 2010 add-in (005, 008) start it: a
    /// sent mail's attachments go to the upload server stand-in and links take their place, for all
    /// recipients at once or for each on their own (the sent item then rewritten), as the server's
    /// policy, merged with the user's, decides.
    /// </summary>
    [Collection(AddinCollection.Name)]
    public sealed class ManagedSendTests : HostedAddinTests
    {
        [Theory]
        [InlineData(11)]
        [InlineData(14)]
        public void ManagedSend_UploadsBothAttachments_AndSendsTheirLinksInstead(int pVersion)
        {
            string small = NewFile("notes.txt", 17);
            string large = NewFile("figures.bin", 3 * SEGMENT_SIZE + 1000);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = Start(pVersion, server);
                host.Addin.BehindLicenceCheck();
                host.Addin.Send("bob@example.org; carol@example.org", "Report", small, large);

                Mail sent = host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Report");
                // The server holds both files as they are.
                string package = Path.GetFileName(Directory.GetDirectories(server.Folder).Single());
                Assert.Equal(new[] { Digest(small), Digest(large) }.OrderBy(d => d), Stored(server).Select(Digest).OrderBy(d => d));
                // One mail to both recipients, with the links in its body and in the links file
                // instead of the files.
                Assert.Equal(new[] { "delivered to bob@example.org, carol@example.org: Report" }, host.Addin.Deliveries());
                Assert.Equal("bob@example.org; carol@example.org", sent.To);
                string links = "https://localhost:" + server.Port + "/download/" + package;
                Assert.Contains("<a href=\"" + links, sent.Body);
                Assert.Contains(">notes.txt</a>", sent.Body);
                Assert.Contains(">figures.bin</a>", sent.Body);
                Assert.Equal("Package_" + package + ".html", sent.Attachments.Single().Key);
                Assert.Contains(links, sent.Attachments.Single().Value);
                Assert.Empty(host.Packages);
            }
        }

        [Theory]
        [InlineData(11)]
        [InlineData(14)]
        public void PrivateSend_SendsEachRecipientTheirOwnLinks_AndRewritesTheSentItemForAll(int pVersion)
        {
            string file = NewFile("contract.pdf", SEGMENT_SIZE + 1);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = Start(pVersion, server);
                host.Addin.BehindLicenceCheck();
                host.Addin.ChooseOptions(true, SERVER_UNAVAILABLE.PROMPT);
                host.Addin.Send("bob@example.org; carol@example.org", "Contract", file);

                Mail sent = host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Contract");
                Assert.Equal(new[] { Digest(file) }, Stored(server).Select(Digest));
                // Each recipient got a mail of their own; Sent Items holds the one for all, with
                // the sender's links and the links file, not the file itself.
                Assert.Equal(new[] { "delivered to bob@example.org: Contract", "delivered to carol@example.org: Contract" },
                    host.Addin.Deliveries().OrderBy(d => d));
                Assert.Single(host.Addin.Folder(OlDefaultFolders.olFolderSentMail));
                Assert.Equal("bob@example.org; carol@example.org", sent.To);
                Assert.Empty(host.Packages);
                Assert.Contains(">contract.pdf</a>", sent.Body);
                Assert.Contains("https://localhost:" + server.Port + "/download/", sent.Attachments.Single().Value);
            }
        }

        [Theory]
        [InlineData(11)]
        [InlineData(14)]
        public void Policy_FromTheServer_IsCachedAndMerged_AndManagesOnlyTheLargeMail(int pVersion)
        {
            string small = NewFile("small.txt", SEGMENT_SIZE - 1);
            string large = NewFile("large.bin", SEGMENT_SIZE);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                // The server's administrator asks for mail to be managed from 16 KB on.
                string policy = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "policy.xml"))
                    .Replace("<pluginUsageRequired>Always<", "<pluginUsageRequired>BasedOnPolicy<")
                    .Replace("<fileSizeEnabled>false<", "<fileSizeEnabled>true<")
                    .Replace("<fileSizeThreshold>5242880<", "<fileSizeThreshold>" + SEGMENT_SIZE + "<")
                    .Replace("<whenDisconnected>Queue<", "<whenDisconnected>Unset<");
                File.WriteAllText(Path.Combine(server.Folder, "policy.xml"), policy);

                Host host = Start(pVersion, server);
                host.Addin.BehindLicenceCheck();
                host.Addin.ChooseOptions(false, SERVER_UNAVAILABLE.SEND);

                string[] policies = host.Addin.Policy();
                Assert.Contains("server usage=BASED_ON_POLICY", policies);
                Assert.Contains("server size=True 16 KB", policies);
                Assert.Contains("cache=cached.policy digest matches", policies);
                // The server decides how mail is managed; what it leaves open is the user's.
                Assert.Contains("merged usage=BASED_ON_POLICY", policies);
                Assert.Contains("merged size=True 16 KB", policies);
                Assert.Contains("server unavailable=PROMPT", policies);
                Assert.Contains("merged unavailable=SEND", policies);

                host.Addin.Send("bob@example.org", "Small", small);
                Mail unmanaged = host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Small");
                host.Addin.BehindLicenceCheck();
                host.Addin.Send("bob@example.org", "Large", large);
                Mail managed = host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Large");

                Assert.Equal("small.txt", unmanaged.Attachments.Single().Key);
                Assert.Equal(new[] { Digest(large) }, Stored(server).Select(Digest));
                Assert.Contains(">large.bin</a>", managed.Body);
            }
        }
    }
}
