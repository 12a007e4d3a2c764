using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The add-in's recovery (001's Recovery, PackageTransfer and the status window's packages) as
    /// the 2003 and the 2010 add-in start it: Outlook quits while a file is part-way to the upload
    /// server stand-in, and the add-in takes the package up again when Outlook starts.
    /// </summary>
    [Collection(AddinCollection.Name)]
    public sealed class RecoveryTests : HostedAddinTests
    {
        private const int FILE_SIZE = 120 * SEGMENT_SIZE;

        /// <summary>
        /// Sends a mail with one large file and quits Outlook once the server holds a few segments,
        /// the first among them (two workers send segments, so a later one may arrive first).
        /// </summary>
        private Host SendAndQuitPartWay(int pVersion, UploadServiceTests.UploadServer pServer, string pFile)
        {
            byte[] first = Head(pFile);
            Host host = Start(pVersion, pServer);
            host.Addin.BehindLicenceCheck();
            host.Addin.Send("bob@example.org", "Archive", pFile);
            Until(() => Stored(pServer).Any(f => new FileInfo(f).Length > 2 * SEGMENT_SIZE && Head(f).SequenceEqual(first)), "a few segments on the server");
            host.Quit();
            Assert.InRange(new FileInfo(Stored(pServer).Single()).Length, 1, FILE_SIZE - 1);
            return host;
        }

        private static byte[] Head(string pPath)
        {
            var head = new byte[SEGMENT_SIZE];
            using (var stream = new FileStream(pPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Read(head, 0, head.Length);
            }
            return head;
        }

        [Theory]
        [InlineData(11)]
        [InlineData(14)]
        public void Recovery_ResumesAPackageStoppedPartWay_FromTheServersResumeSegment(int pVersion)
        {
            string file = NewFile("archive.bin", FILE_SIZE);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = SendAndQuitPartWay(pVersion, server, file);

                host = Start(pVersion, server, host);
                host.Addin.BehindLicenceCheck();
                Mail sent = host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Archive");

                Assert.Equal(Digest(file), Digest(Stored(server).Single()));
                Assert.Contains(">archive.bin</a>", sent.Body);
                Assert.Contains(host.Log(), l => l.Contains(" CheckFileStatus called with result OK, starting segment ID ") && !l.EndsWith(" ID 0"));
            }
        }

        [Fact]
        public void Recovery_CleansAPackageWhoseMailLeftTheOutbox_AndAbortsItOnTheServer()
        {
            string file = NewFile("archive.bin", FILE_SIZE);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = SendAndQuitPartWay(11, server, file);

                host = Start(11, server, host);
                host.Addin.BehindLicenceCheck();
                host.Addin.DeleteFromOutbox("Archive");

                Until(() => Directory.GetDirectories(server.Folder).Length == 0, "the package aborted on the server");
                host.ExpectLog(" Cleaning package.");
                Assert.Empty(host.Packages);
                Assert.Empty(host.Addin.Folder(OlDefaultFolders.olFolderSentMail));
            }
        }

        /// <summary>
        /// The server the add-in comes back to no longer knows the package: each attempt fails for
        /// good, the fifth makes the package unrecoverable, and the user recovers the mail.
        /// </summary>
        [Fact]
        public void RecoverEmail_OnAPackageUnrecoverableAfterFiveFaults_MovesTheMailToDrafts()
        {
            string file = NewFile("archive.bin", FILE_SIZE);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            using (var newServer = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = SendAndQuitPartWay(14, server, file);
                // A segment request cut off by the quit may already count as a fault.
                int faults = int.Parse(System.Xml.Linq.XDocument.Load(Path.Combine(host.Packages.Single(), "Package.xml")).Root.Element("FaultCount").Value);

                host = Start(14, newServer, host);
                host.Addin.BehindLicenceCheck();
                host.Addin.ClickRibbon("btnStatus");
                // Recovery tries the package every 15 seconds, five times.
                Until(() => host.Addin.Windows().Contains("button Recover Message"), "the package unrecoverable", 3);
                Assert.Equal(5 - faults, host.Log().Count(l => l.Contains(" not uploaded, result Unknown package, ")));
                host.Addin.Press("Recover Message");
                host.Addin.Press("OK");

                Mail draft = host.WaitForMail(OlDefaultFolders.olFolderDrafts, "Archive");
                Assert.Equal("archive.bin", draft.Attachments.Single().Key);
                Assert.Empty(host.Addin.Folder(OlDefaultFolders.olFolderOutbox));
                Until(() => host.Packages.Length == 0, "the package cleaned");
            }
        }

        /// <summary>
        /// The server's part of the file was damaged while Outlook was off: the digest after the
        /// resumed upload is refused, and the next attempt sends the whole file again.
        /// </summary>
        [Fact]
        public void InvalidDigest_AfterAResumedUpload_SendsTheWholeFileAgain()
        {
            string file = NewFile("archive.bin", FILE_SIZE);

            using (var server = new UploadServiceTests.UploadServer("8.0"))
            {
                Host host = SendAndQuitPartWay(11, server, file);
                using (var stored = new FileStream(Stored(server).Single(), FileMode.Open))
                {
                    stored.Write(new byte[100], 0, 100);
                }

                host = Start(11, server, host);
                host.Addin.BehindLicenceCheck();
                host.WaitForMail(OlDefaultFolders.olFolderSentMail, "Archive");

                Assert.Equal(Digest(file), Digest(Stored(server).Single()));
                string[] log = host.Log();
                int invalid = System.Array.FindIndex(log, l => l.Contains(" Digest invalid "));
                Assert.InRange(invalid, 0, log.Length);
                Assert.DoesNotContain(log.Skip(invalid), l => l.Contains(" CheckFileStatus called "));
                Assert.Contains(log.Skip(invalid), l => l.Contains(" Digest valid "));
            }
        }
    }
}
