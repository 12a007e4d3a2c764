/*
 * Runs the add-in's service calls against a separately started upload server process and checks
 * both each call's ServiceResult and the flags and values the calls leave in AddinState and the
 * passed entities. Each test gets a fresh class instance, so the field initializer starts a server
 * on its own port and the constructor points AddinSettings at it, remembering the old values.
 * Dispose stops that server and writes the remembered settings back. Tests that need a second
 * server or other credentials call UseServer again inside the test. Helpers build a one-file
 * package, create it on the server and send it segment by segment, so the later tests can reach
 * states that need earlier calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SharedAddin.Entity;
using SharedAddin.MailExpressService;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Util;
using Xunit;
using OlBodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat;
using OlMailRecipientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType;

namespace Tests
{
    /// <summary>
    /// The add-in's service layer (ServiceMethodInvoker over ServiceMethods and the WCF clients) in
    /// the running add-in, against the upload server stand-in, which each test starts on a free
    /// localhost port with its own folder. The connection comes from AddinSettings as the connection
    /// dialog sets it: host, port, manual login, protected user name and password; each test puts
    /// back what was there.
    /// </summary>
    [Collection(AddinCollection.Name)]
    public class UploadServiceTests : IDisposable
    {
        private const string USER = "alice";
        private const string PASSWORD = "secret";
        private const int SEGMENT_SIZE = 1000;
        /// <summary>
        /// Longer than the 30-second timeout the invoker is built with in Invoke, so one timed-out
        /// attempt and its retry can both start before the test gives up.
        /// </summary>
        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Field initializers run before the constructor body, so this server is already listening
        /// when the constructor reads _server.Port.
        /// </summary>
        private readonly UploadServer _server = new UploadServer("8.0");
        /// <summary>
        /// Host, port, login type, user name and password, in that order, as read before UseServer
        /// overwrites them; Dispose restores them by Item1 to Item5.
        /// </summary>
        private readonly Tuple<string, int, LOGIN_TYPE, string, string> _settings;

        public UploadServiceTests()
        {
            AddinSettings settings = AddinSettings.Instance;
            _settings = Tuple.Create(settings.Host, settings.Port, settings.LoginType, settings.Username, settings.Password);
            UseServer(_server.Port, PASSWORD);
        }

        public void Dispose()
        {
            // Stopping the server here also copes with a test that already disposed it: HasExited
            // is then true, File.Delete does not throw for a file that is gone, and the folder is
            // checked before deletion.
            _server.Dispose();

            AddinSettings settings = AddinSettings.Instance;

            // Takes the same lock as UseServer, so another writer holding the settings object
            // never sees a half-restored connection.
            lock (settings)
            {
                settings.Host = _settings.Item1;
                settings.Port = _settings.Item2;
                settings.LoginType = _settings.Item3;
                settings.Username = _settings.Item4;
                settings.Password = _settings.Item5;
            }
        }

        [Fact]
        public void CheckVersion_ListingTheClientVersion_ClearsTheMismatch()
        {
            // The flag is set first so that clearing it is something the call must actually do.
            AddinState.Instance.State |= ADDIN_STATE.VERSION_MISMATCH;

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.CheckVersionDelegate));

            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            Assert.False(AddinState.Instance.State.HasFlag(ADDIN_STATE.VERSION_MISMATCH));
        }

        [Fact]
        public void CheckVersion_NotListingTheClientVersion_SetsTheMismatch()
        {
            // This server accepts only 7.0 and 7.5, while the fixture's server accepts 8.0; the
            // client's version is expected to be in the second list only.
            using (var older = new UploadServer("7.0", "7.5"))
            {
                UseServer(older.Port, PASSWORD);

                ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.CheckVersionDelegate));

                Assert.True(result.IsVersionMismatch());
                Assert.True(AddinState.Instance.State.HasFlag(ADDIN_STATE.VERSION_MISMATCH));
            }
        }

        [Fact]
        public void Connect_LicenceUnavailable_SetsTheLicenceState_WhichOtherAnswersKeep()
        {
            // Cleared first so the assertion below shows that the Connect answer set it.
            AddinState.Instance.State &= ~ADDIN_STATE.LICENSE_UNAVAILABLE;

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.ConnectDelegate));
            // A later call with an OK answer must not clear the licence flag that Connect set.
            ServiceResult policy = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.GetPolicyDelegate, new PolicySettings()));

            Assert.True(result.IsLicenseUnavailable());
            Assert.True(ServiceResult.WebServiceResultOk(policy), policy.ExceptionMessage);
            Assert.True(AddinState.Instance.State.HasFlag(ADDIN_STATE.LICENSE_UNAVAILABLE));
            Assert.True(AddinState.Instance.IsDisabled());
            Assert.False(AddinState.Instance.State.HasFlag(ADDIN_STATE.DISCONNECTED));
        }

        [Fact]
        public void GetPolicy_FillsThePolicySettings()
        {
            var policy = new PolicySettings();

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.GetPolicyDelegate, policy));

            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            // Every expected value here is what the server answers for a policy; none of them
            // comes from the freshly constructed PolicySettings.
            Assert.Equal(2147483648m, policy.MaxPackageSize);
            Assert.Equal(new[] { "exe", "vbs", "bat" }, policy.ExcludedFileTypes);
            Assert.Equal(5, policy.TotalFileSize);
            Assert.Equal(FILE_SIZE_UNIT.MB, policy.TotalFileSizeUnit);
            Assert.Equal(LINK_EXPIRATION_UNIT.WEEKS, policy.LinkExpirationUnit);
            Assert.Equal(SERVER_UNAVAILABLE.QUEUE, policy.ServerUnavailableBehavior);
            Assert.False(policy.IgnoreDigestValidation);
            Assert.True(policy.ReplyLinkEnabled);
            Assert.False(policy.ReplyLinkEnforced);
            Assert.Equal("en-US", policy.SampleInvitations.Single().Culture);
        }

        [Fact]
        public void CreatePackage_GivesIDsAndLinksUnderTheServersAddress()
        {
            Package package = NewPackage(new byte[2500]);

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.CreatePackageDelegate, package));

            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            Assert.Equal(40, package.ID.Length);
            // Links must use https and the port this server was given, which is only known at run
            // time.
            Assert.StartsWith("https://localhost:" + _server.Port + "/", package.AnonymousURL);
            Assert.NotNull(package.Files[0].ID);
            // one link per recipient, the sender (last) included
            Assert.Equal(3, package.PrivateURLs.Distinct().Count());
            Assert.Equal(3, package.Files[0].PrivateDownloadURLs.Distinct().Count());
        }

        [Fact]
        public void Segments_AreStoredAtTheirPlace_AndStatusResumesAfterThem()
        {
            byte[] content = Content(2500);
            Package package = CreatedPackage(content);
            PackageFile file = package.Files[0];

            // Segment size 1000 and 2500 bytes give segments 0, 1 and 2 of 1000, 1000 and 500
            // bytes. The status counts segments stored without a gap from the start: segment 2
            // alone leaves 0, adding 0 gives 1, adding 1 gives 3.
            Assert.Equal(0, FileStatus(file));
            // out of order, as the two segment workers may send them; the short last segment in a
            // whole buffer, as the add-in sends it
            Assert.True(ServiceResult.WebServiceResultOk(UploadSegment(file, content, 2)));
            Assert.Equal(0, FileStatus(file));
            Assert.True(ServiceResult.WebServiceResultOk(UploadSegment(file, content, 0)));
            Assert.Equal(1, FileStatus(file));
            Assert.True(ServiceResult.WebServiceResultOk(UploadSegment(file, content, 1)));
            Assert.Equal(3, FileStatus(file));
            // Segment 3 would start at byte 3000, past the 2500-byte file, so the server must
            // reject its index.
            Assert.Equal(resultStatus.InvalidIndex, UploadSegment(file, content, 3).WebServiceResult);

            // The stored file must be exactly 2500 bytes, so the random tail of the last 1000-byte
            // buffer must not have been written.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_server.Folder, package.ID, file.ID)));
        }

        [Fact]
        public void FileComplete_ChecksTheDigest_AndAWrongOneStartsTheFileOver()
        {
            byte[] content = Content(2500);
            Package package = CreatedPackage(content);
            PackageFile file = package.Files[0];
            UploadAll(file, content);

            // A digest the test expects not to match the content.
            ServiceResult wrong = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.UploadFileCompleteDelegate, file.ID, new string('0', 40)));
            Assert.True(wrong.IsInvalidDigest());
            // The status goes back to 0 after the wrong digest, which is why every segment is sent
            // again before the right digest is tried.
            Assert.Equal(0, FileStatus(file));

            UploadAll(file, content);
            ServiceResult right = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.UploadFileCompleteDelegate, file.ID, file.Digest));
            Assert.True(ServiceResult.WebServiceResultOk(right), right.ExceptionMessage);
        }

        [Fact]
        public void PackageComplete_AnswersTheTemplatesThePostprocessorFills_AndEndsThePackage()
        {
            byte[] content = Content(2500);
            Package package = CreatedPackage(content);
            PackageFile file = package.Files[0];
            // Completing a package whose segments have not arrived is refused.
            Assert.Equal(resultStatus.InvalidRequest, Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.UploadPackageCompleteDelegate, package)).WebServiceResult);
            UploadAll(file, content);

            // UploadFileComplete is not called first; after the segments alone the server accepts
            // package completion.
            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.UploadPackageCompleteDelegate, package));

            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            Assert.Contains("${PickupPageLink}", package.Template);
            Assert.Contains("${FileLink.0}", package.Template);
            Assert.Contains("${FileLink.0}", package.LinksAttachmentTemplate);
            // Once the package has ended, even a segment it would have accepted earlier is refused
            // with TerminalState.
            Assert.Equal(resultStatus.TerminalState, UploadSegment(file, content, 0).WebServiceResult);
        }

        [Fact]
        public void AbortPackage_EndsThePackage_AndUnknownIDsAreInvalidReferences()
        {
            Package package = CreatedPackage(Content(10));

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.AbortPackageDelegate, package.ID));

            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            // Aborting removes the package's folder under the server folder.
            Assert.False(Directory.Exists(Path.Combine(_server.Folder, package.ID)));
            // A second abort of the same package reports TerminalState, not success, while an ID
            // the server never gave reports InvalidReference.
            Assert.Equal(resultStatus.TerminalState, Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.AbortPackageDelegate, package.ID)).WebServiceResult);
            Assert.Equal(resultStatus.InvalidReference, Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.AbortPackageDelegate, "unknown")).WebServiceResult);
        }

        [Fact]
        public void WrongPassword_SetsTheUnauthorizedState()
        {
            // Same server and user, but the server only accepts the password it was started with.
            UseServer(_server.Port, "wrong");

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.ConnectDelegate));

            Assert.Equal(UNAUTHORIZED_STATE.BAD_CREDENTIALS, result.UnauthorizedState);
            Assert.Equal(UNAUTHORIZED_STATE.BAD_CREDENTIALS, AddinState.Instance.UnauthorizedState);
            Assert.True(AddinState.Instance.State.HasFlag(ADDIN_STATE.DISCONNECTED));
        }

        [Fact]
        public void ServerStopped_SetsTheDisconnectedState()
        {
            // A first successful Connect makes sure the flag below starts cleared, so the later
            // assertion shows that losing the server set it.
            Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.ConnectDelegate));
            Assert.False(AddinState.Instance.State.HasFlag(ADDIN_STATE.DISCONNECTED));
            // Kills the server process; the class's Dispose later calls this again.
            _server.Dispose();

            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.ConnectDelegate));

            Assert.Equal(SERVICE_RESULT.COMMUNICATION_EXCEPTION, result.Result);
            Assert.True(AddinState.Instance.State.HasFlag(ADDIN_STATE.DISCONNECTED));
        }

        #region Helpers

        /// <summary>
        /// What the connection dialog stores when OK is pressed.
        /// </summary>
        private static void UseServer(int pPort, string pPassword)
        {
            AddinSettings settings = AddinSettings.Instance;

            lock (settings)
            {
                // The user name and password are stored through Encryption.Protect, in the
                // protected form the add-in keeps them.
                settings.Host = "localhost";
                settings.Port = pPort;
                settings.LoginType = LOGIN_TYPE.MANUAL;
                settings.Username = Encryption.Protect(USER);
                settings.Password = Encryption.Protect(pPassword);
            }
        }

        /// <summary>
        /// A new invoker per call, with state changes on, as the add-in's callers make them; the
        /// invoker retries timeouts without end, so the wait is bounded here.
        /// </summary>
        private static ServiceResult Invoke(Func<ServiceMethodInvoker, ServiceResult> pCall)
        {
            // Runs on a pool thread so Wait can bound it; if Wait fails, Assert throws and the
            // task may still be running.
            Task<ServiceResult> call = Task.Run(() =>
            {
                // A new invoker per call, disposed after it, so no client state is carried from
                // one call to the next.
                using (var invoker = new ServiceMethodInvoker(TimeSpan.FromSeconds(30), false))
                {
                    return pCall(invoker);
                }
            });

            Assert.True(call.Wait(CallTimeout), "the call did not end in time");
            return call.Result;
        }

        private static byte[] Content(int pLength)
        {
            var content = new byte[pLength];
            // Seeded with the length, so two calls with the same length give the same bytes.
            new Random(pLength).NextBytes(content);
            return content;
        }

        /// <summary>
        /// A package as the add-in keeps it (Package.xml): one file, two recipients and the sender.
        /// </summary>
        private static Package NewPackage(byte[] pContent)
        {
            // The content goes to a real temporary file because PackageFile is built from a
            // FileInfo and hashed from a stream.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pContent);
            var file = new PackageFile(new FileInfo(path), "report.pdf", "00000000");

            using (FileStream stream = File.OpenRead(path))
            {
                // Sets the digest that FileComplete is later sent as the right one.
                file.ComputeNonIncrementalHash(stream);
            }

            return new Package
            {
                Subject = "Report",
                SegmentSize = SEGMENT_SIZE,
                Settings = new PackageSettings(),
                EmailFormat = OlBodyFormat.olFormatHTML,
                Files = new[] { file },
                ExpandedRecipients = new[]
                {
                    new Recipient(OlMailRecipientType.olTo, "bob@example.org", "Bob"),
                    new Recipient(OlMailRecipientType.olCC, "carol@example.org", "Carol")
                },
                Sender = new Recipient(OlMailRecipientType.olOriginator, "alice@example.org", "Alice")
            };
        }

        private static Package CreatedPackage(byte[] pContent)
        {
            Package package = NewPackage(pContent);
            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.CreatePackageDelegate, package));
            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            return package;
        }

        private static long FileStatus(PackageFile pFile)
        {
            // The status comes back through args[1], so the array is kept and read after the call;
            // 0L makes the slot a boxed long, which the cast below needs.
            object[] args = { pFile.ID, 0L };
            ServiceResult result = Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.UploadFileStatusDelegate, args));
            Assert.True(ServiceResult.WebServiceResultOk(result), result.ExceptionMessage);
            return (long)args[1];
        }

        /// <summary>
        /// One segment in a whole segment buffer, as PackageTransfer reads it; past the file's end
        /// the buffer holds what an earlier segment left there.
        /// </summary>
        private static ServiceResult UploadSegment(PackageFile pFile, byte[] pContent, long pSegmentID)
        {
            var segment = new PackageSegment(SEGMENT_SIZE);
            // Random bytes fill the whole buffer first, so any tail beyond size differs from the
            // content and would show up if the server stored it.
            new Random().NextBytes(segment.Data);
            long offset = pSegmentID * SEGMENT_SIZE;
            // For segment 2 of 2500 bytes: offset 2000, size min(1000, 500) = 500. For segment 3:
            // offset 3000, 2500 - 3000 is negative, so size is 0.
            int size = (int)Math.Max(0, Math.Min(SEGMENT_SIZE, pContent.Length - offset));
            // Clamping the source index to the length lets segment 3 copy 0 bytes from index 2500,
            // which Array.Copy accepts.
            Array.Copy(pContent, Math.Min(offset, pContent.Length), segment.Data, 0, size);
            segment.UpdateInfo(pSegmentID, size, pFile);

            return Invoke(pInvoker => pInvoker.InvokeMethod(pInvoker.UploadSegmentDelegate, segment));
        }

        private static void UploadAll(PackageFile pFile, byte[] pContent)
        {
            // Sends segments while their start lies inside the content: 0, 1 and 2 for 2500 bytes,
            // only 0 for 10 bytes.
            for (long id = 0; id * SEGMENT_SIZE < pContent.Length; id++)
            {
                Assert.True(ServiceResult.WebServiceResultOk(UploadSegment(pFile, pContent, id)));
            }
        }

        /// <summary>
        /// The stand-in (stubs/UploadServer) as a process on a free port with its own folder; its
        /// certificate is the one setup-certificate.sh made, installed here for that port.
        /// </summary>
        internal sealed class UploadServer : IDisposable
        {
            /// <summary>
            /// Mono's HttpListener looks here for a certificate and private key named after the
            /// port it serves https on.
            /// </summary>
            private static readonly string CertificateFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");

            private readonly Process _process;

            public int Port { get; }
            public string Folder { get; }

            public UploadServer(params string[] pAcceptedVersions)
                : this(0, pAcceptedVersions)
            {
            }

            /// <summary>
            /// On pPort, or on a free port when it is 0.
            /// </summary>
            public UploadServer(int pPort, params string[] pAcceptedVersions)
            {
                // Port 0 lets the system pick a free port; the listener is stopped right away so
                // the server process can bind it.
                var listener = new TcpListener(IPAddress.Loopback, pPort);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                Folder = Path.Combine(Path.GetTempPath(), "upload-server-" + Guid.NewGuid().ToString("N"));
                // Copies the certificate and key under the new port's name, overwriting leftovers
                // from an earlier run on the same port.
                File.Copy(Path.Combine(CertificateFolder, "localhost.cer"), Path.Combine(CertificateFolder, Port + ".cer"), true);
                File.Copy(Path.Combine(CertificateFolder, "localhost.pvk"), Path.Combine(CertificateFolder, Port + ".pvk"), true);

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadServer.exe");
                // Arguments are the server executable, port, user, password, folder and the
                // accepted versions; paths are quoted because they may contain spaces.
                _process = Process.Start(new ProcessStartInfo("mono",
                    string.Join(" ", new[] { "\"" + exe + "\"", Port.ToString(), USER, PASSWORD, "\"" + Folder + "\"" }.Concat(pAcceptedVersions)))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });

                // The first output line is taken as the sign that the server is up; null means
                // output ended, so the process stopped before that.
                Task<string> started = _process.StandardOutput.ReadLineAsync();
                Assert.True(started.Wait(TimeSpan.FromSeconds(30)) && started.Result != null, "the upload server did not start");
            }

            public void Dispose()
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    // Waits up to 10 seconds for the killed process to end.
                    _process.WaitForExit(10000);
                }

                // Removes the per-port certificate files that the constructor copied for this
                // port.
                File.Delete(Path.Combine(CertificateFolder, Port + ".cer"));
                File.Delete(Path.Combine(CertificateFolder, Port + ".pvk"));

                if (Directory.Exists(Folder))
                {
                    Directory.Delete(Folder, true);
                }
            }
        }

        #endregion
    }
}
