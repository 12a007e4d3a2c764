/*
 * Starts one add-in on a UI thread of its own that runs a Windows Forms message loop, then lets
 * tests reach it through that loop, with its workspace and timeout set in the current user's
 * registry. AddinCollection gives every test class that names it the same AddinFixture, built
 * before the first such class runs. SharedAddinTests then calls the add-in's own classes:
 * ClientPolicy and ServerPolicy, CriteriaChecker, AddinState, ServiceClient, Package with
 * Workspace, and IOUtils. The policy singletons are shared, and values a test sets on them stay
 * there for the tests that run after it. Anything that touches an Outlook item goes through OnUi.
 * Dispose shuts the add-in down before it ends the message loop and clears the registry values and
 * files.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OfficeStandIn;
using SharedAddin;
using SharedAddin.Entity;
using SharedAddin.Processors;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Util;
using SharedAddin.VersionCompatibilityService;
using Xunit;
using Exception = System.Exception;
using Forms = System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// The add-in (001) built as Outlook 2003 builds it, in the stand-in Outlook on a UI thread of
    /// its own, with its workspace in a temporary folder and a seven-second communication timeout
    /// in its registry settings. The policy files beside SharedAddin.dll are removed first; they,
    /// those registry values and the policy digest the add-in stores are removed at the end.
    /// </summary>
    public sealed class AddinFixture : IDisposable
    {
        /// <summary>
        /// The constructor writes only the first three, by index, so the order here matters;
        /// Dispose deletes all four, PolicyDigest included, although the fixture never writes it.
        /// </summary>
        private static readonly string[] RegistryValues = { "FileStorePath", "CommunicationTimeout", "LoginType", "PolicyDigest" };
        /// <summary>
        /// Joined in Dispose once the message loop has been told to exit.
        /// </summary>
        private readonly Thread _uiThread;

        /// <summary>
        /// A new GUID in the name keeps each run's workspace apart. It is both the add-in's
        /// FileStorePath and the data folder given to OutlookApplication, and Dispose deletes it
        /// with everything in it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SharedAddinTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Set on the UI thread inside the thread body, and read by other threads only after
        /// started is signalled.
        /// </summary>
        public OutlookApplication Outlook { get; private set; }

        public AddinFixture()
        {
            // Runs before the add-in starts, so it does not load policy files left by an earlier
            // run.
            DeleteAddinFiles();
            Directory.CreateDirectory(Folder);
            using (var key = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey))
            {
                key.SetValue(RegistryValues[0], Folder);
                // Read back as seven seconds;
                // ServiceClient_TimeoutFromTheSettings_DoublesAfterEachTimeout expects exactly
                // this value.
                key.SetValue(RegistryValues[1], "00:00:07");
                key.SetValue(RegistryValues[2], "MANUAL");
            }

            // Signalled whether creation succeeds or throws, so the constructor never waits the
            // full minute just because startup failed.
            var started = new ManualResetEvent(false);
            Exception error = null;
            _uiThread = new Thread(() =>
            {
                try
                {
                    // Both the Outlook object and the add-in are created on this thread, which is
                    // the thread that later runs the message loop and every OnUi action.
                    Outlook = new OutlookApplication(11, OlAccountType.olPop3, "user", "user@localhost", Folder);
                    Addin = new Addin(Outlook);
                }
                catch (Exception e)
                {
                    error = e;
                }
                started.Set();
                // The loop starts only when creation succeeded; otherwise the thread ends and the
                // constructor rethrows the captured exception.
                if (error == null)
                {
                    // Application.Run with no form blocks until ExitThread is called on this
                    // thread, which Dispose posts through OnUi.
                    Forms.Application.Run();
                }
            });
            // A background thread cannot keep the test process alive if Dispose never gets as far
            // as Join.
            _uiThread.IsBackground = true;
            // The apartment state has to be set before Start, and Windows Forms on this thread
            // needs STA.
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.Start();
            // Once this wait returns, Outlook, Addin and error have all been written by the UI
            // thread.
            Assert.True(started.WaitOne(TimeSpan.FromMinutes(1)), "the add-in did not start within a minute");
            if (error != null)
            {
                // Rethrown here so that the fixture fails and the collection's tests report the
                // startup error.
                throw error;
            }
        }

        /// <summary>
        /// Assigned on the UI thread after Outlook, in the same try block, so it stays null when
        /// OutlookApplication throws.
        /// </summary>
        public Addin Addin { get; private set; }

        /// <summary>
        /// Runs pAction on the add-in's UI thread, as its own code does through SyncContext, and
        /// waits a minute at most for it.
        /// </summary>
        public void OnUi(Action pAction)
        {
            // Post only queues the action, so this event is what makes OnUi wait for it. Calling
            // OnUi from the UI thread itself would block the very thread that has to run the
            // action, and it would fail only after the minute.
            Exception error = null;
            var done = new ManualResetEvent(false);
            Addin.SyncContext.Post(_ =>
            {
                try
                {
                    pAction();
                }
                catch (Exception e)
                {
                    error = e;
                }
                // Set after the catch, so an action that throws still releases the waiting test
                // thread.
                done.Set();
            }, null);
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)), "the add-in's UI thread did not answer within a minute");
            if (error != null)
            {
                // ExceptionDispatchInfo keeps the UI thread's stack trace when the exception is
                // thrown again on the test thread.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// The MailItem is created on the UI thread. Later changes to it go through OnUi, as
        /// Package_SerializeAndDeserialize_GiveBackThePackageAndItsSettings does.
        /// </summary>
        public Email NewEmail()
        {
            Email email = null;
            OnUi(() => email = new Email((MailItem)Outlook.CreateItem(OlItemType.olMailItem)));
            return email;
        }

        public void Dispose()
        {
            // Shutdown is posted while the message loop is still running, so it can run on the
            // add-in's own thread before the loop stops.
            OnUi(() => Addin.AddIn_Shutdown(null, null));
            // ExitThread ends Application.Run, which lets the UI thread finish so that the Join
            // below can succeed.
            OnUi(Forms.Application.ExitThread);
            Assert.True(_uiThread.Join(TimeSpan.FromMinutes(1)), "the add-in did not shut down within a minute");
            using (var key = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey))
            {
                // Passing false to DeleteValue means a value that was never written, such as
                // PolicyDigest, does not throw.
                Array.ForEach(RegistryValues, v => key.DeleteValue(v, false));
            }
            DeleteAddinFiles();
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Takes its file names from AddinInOutlookTests.AddinFiles. File.Delete does not throw for
        /// a file that is not there, so this works both before a run and after it.
        /// </summary>
        private static void DeleteAddinFiles()
        {
            foreach (var file in AddinInOutlookTests.AddinFiles)
            {
                File.Delete(Path.Combine(SharedAddin.Assembly.AssemblyPath, file));
            }
        }
    }

    /// <summary>
    /// One running add-in for every test class that needs it, started before the first of them:
    /// its settings, state and service clients are one per process.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class AddinCollection : ICollectionFixture<AddinFixture>
    {
        /// <summary>
        /// The string that every [Collection] attribute names; xUnit runs the classes in one
        /// collection one after another, sharing a single AddinFixture.
        /// </summary>
        public const string Name = "Running add-in";
    }

    /// <summary>
    /// The rules the add-in's jobs rest on (001), through its own classes in the running add-in:
    /// the merge of the server's and the user's policy, which messages are managed, the add-in
    /// state, the service timeouts, the saved package and the file-size texts.
    /// </summary>
    [Collection(AddinCollection.Name)]
    public sealed partial class SharedAddinTests
    {
        private const long MB = 1024 * 1024;
        /// <summary>
        /// Supplied by xUnit, and the same instance for every test class in the collection.
        /// </summary>
        private readonly AddinFixture _addin;

        public SharedAddinTests(AddinFixture pAddin)
        {
            _addin = pAddin;
        }

        /// <summary>
        /// The size is split evenly with integer division, so NewPackage(10, "a.txt", "b.txt")
        /// gives two files of 5 bytes each. NewPackage(0) gives an empty Files array, and with no
        /// names the division inside Select never runs.
        /// </summary>
        private static Package NewPackage(long pSize, params string[] pFileNames)
        {
            return new Package
            {
                Settings = new PackageSettings(),
                Size = pSize,
                EmailFormat = OlBodyFormat.olFormatHTML,
                Files = pFileNames.Select(n => new PackageFile { Name = n, Size = pSize / pFileNames.Length }).ToArray()
            };
        }

        [Fact]
        public void ClientPolicy_Serialize_KeepsTheUsersChoicesWithinTheServersLimits()
        {
            // Writes straight to the singleton server policy, and nothing resets these values
            // after the test.
            PolicySettings server = ServerPolicy.Instance.Settings;
            server.UsageRequired = USAGE_REQUIRED.BASED_ON_POLICY;
            server.TotalFileSizeEnabled = true;
            server.TotalFileSize = 500;
            server.TotalFileSizeUnit = FILE_SIZE_UNIT.MB;
            server.NumberOfAttachmentsEnabled = true;
            server.NumberOfAttachments = 5;
            server.FileTypeEnabled = true;
            server.FileTypes = new[] { "pdf" };
            server.LinkExpirationEnabled = true;
            server.LinkExpiration = 1;
            server.LinkExpirationUnit = LINK_EXPIRATION_UNIT.WEEKS;
            server.ManageEmbeddedAttachments = true;
            server.IgnoreDigestValidation = false;
            server.ServerUnavailableBehavior = SERVER_UNAVAILABLE.QUEUE;
            server.ReplyLinkEnabled = true;
            server.ReplyLinkEnforced = false;
            server.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;

            ClientPolicy client = ClientPolicy.Instance;
            PolicySettings user = client.Settings;
            user.UsageRequired = USAGE_REQUIRED.DONT_REQUIRE;
            user.TotalFileSize = 2;
            user.TotalFileSizeUnit = FILE_SIZE_UNIT.GB;
            user.NumberOfAttachments = 3;
            user.FileTypes = new[] { "doc" };
            user.LinkExpiration = 10;
            user.LinkExpirationUnit = LINK_EXPIRATION_UNIT.DAYS;
            user.ManageEmbeddedAttachments = false;
            user.IgnoreDigestValidation = true;
            user.ServerUnavailableBehavior = SERVER_UNAVAILABLE.SEND;
            user.ReplyLinkIncluded = REPLY_LINK_INCLUDED.WHEN_MANAGED;
            // After Serialize, Settings holds the merged policy while SavedSettings holds what the
            // user entered; the assertions below read both.
            client.Serialize();

            PolicySettings merged = client.Settings;
            // The user cannot drop a policy the server bases on limits.
            Assert.Equal(USAGE_REQUIRED.BASED_ON_POLICY, merged.UsageRequired);
            // The smaller limit wins, compared in bytes: 500 MB against 2 GB, 3 against 5.
            Assert.Equal(Tuple.Create(500L, FILE_SIZE_UNIT.MB), Tuple.Create(merged.TotalFileSize, merged.TotalFileSizeUnit));
            // Of the two attachment limits, the user's 3 is smaller than the server's 5, so it
            // wins.
            Assert.Equal(3, merged.NumberOfAttachments);
            // File types are combined, with the server's first and the user's after them.
            Assert.Equal(new[] { "pdf", "doc" }, merged.FileTypes);
            // One week is 7 days, which is shorter than the user's 10 days, so the server's expiry
            // stands in its own unit.
            Assert.Equal(Tuple.Create(1, LINK_EXPIRATION_UNIT.WEEKS), Tuple.Create(merged.LinkExpiration, merged.LinkExpirationUnit));
            // What the server switches on or decides stays so; a reply link it leaves open is the user's.
            Assert.True(merged.ManageEmbeddedAttachments);
            // The server's false overrides the user's true here.
            Assert.False(merged.IgnoreDigestValidation);
            // The server's QUEUE overrides the user's SEND.
            Assert.Equal(SERVER_UNAVAILABLE.QUEUE, merged.ServerUnavailableBehavior);
            // The server enables the reply link without enforcing it, so the user's WHEN_MANAGED
            // is kept.
            Assert.Equal(REPLY_LINK_INCLUDED.WHEN_MANAGED, merged.ReplyLinkIncluded);
            // The file keeps the user's own values, not the server's.
            Assert.Equal(Tuple.Create(2L, FILE_SIZE_UNIT.GB), Tuple.Create(client.SavedSettings.TotalFileSize, client.SavedSettings.TotalFileSizeUnit));
            Assert.Equal(new[] { "doc" }, client.SavedSettings.FileTypes);
        }

        [Fact]
        public void ClientPolicy_Serialize_ServerAlwaysAndEnforcedWin_LimitsAreTheUsersOutsideBasedOnPolicy()
        {
            PolicySettings server = ServerPolicy.Instance.Settings;
            // When the server requires AlWAYS, the user's BASED_ON_POLICY is overridden.
            server.UsageRequired = USAGE_REQUIRED.AlWAYS;
            server.TotalFileSizeEnabled = true;
            server.TotalFileSize = 1;
            server.TotalFileSizeUnit = FILE_SIZE_UNIT.MB;
            server.ManageEmbeddedAttachments = false;
            server.ServerUnavailableBehavior = SERVER_UNAVAILABLE.PROMPT;
            server.ReplyLinkEnabled = true;
            server.ReplyLinkEnforced = true;
            server.ReplyLinkIncluded = REPLY_LINK_INCLUDED.ALWAYS;

            ClientPolicy client = ClientPolicy.Instance;
            PolicySettings user = client.Settings;
            user.UsageRequired = USAGE_REQUIRED.BASED_ON_POLICY;
            user.TotalFileSize = 2;
            user.TotalFileSizeUnit = FILE_SIZE_UNIT.GB;
            user.ManageEmbeddedAttachments = true;
            user.ServerUnavailableBehavior = SERVER_UNAVAILABLE.SEND;
            user.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
            client.Serialize();

            PolicySettings merged = client.Settings;
            Assert.Equal(USAGE_REQUIRED.AlWAYS, merged.UsageRequired);
            // Under AlWAYS the size limit does not decide management, so the user's 2 GB stands
            // against the server's 1 MB.
            Assert.Equal(Tuple.Create(2L, FILE_SIZE_UNIT.GB), Tuple.Create(merged.TotalFileSize, merged.TotalFileSizeUnit));
            // The server's false does not switch off the user's true; only a server value of true
            // is forced onto the merge.
            Assert.True(merged.ManageEmbeddedAttachments);
            // The server's PROMPT leaves the user's SEND in place.
            Assert.Equal(SERVER_UNAVAILABLE.SEND, merged.ServerUnavailableBehavior);
            // Because the reply link is enforced, the server's ALWAYS replaces the user's
            // DONT_INCLUDE.
            Assert.Equal(REPLY_LINK_INCLUDED.ALWAYS, merged.ReplyLinkIncluded);

            server.ReplyLinkEnabled = false;
            client.Serialize();
            // With the link disabled, the server's ALWAYS no longer applies, and the result is
            // DONT_INCLUDE, which is also what the user chose.
            Assert.Equal(REPLY_LINK_INCLUDED.DONT_INCLUDE, client.Settings.ReplyLinkIncluded);
        }

        [Fact]
        public void PolicySettings_AServerPolicyDifferingOnlyInFirstVisitExpiry_IsAChangedPolicy()
        {
            // Works on a copy, so the singleton's settings are left untouched.
            var current = new PolicySettings(ServerPolicy.Instance.Settings);
            var received = new PolicySettings(current) { ExpireLinkOnFirstVisit = !current.ExpireLinkOnFirstVisit };

            Assert.True(current.Equals(new PolicySettings(current)));
            // This one field alone makes Equals false, so a received policy that changes only it
            // counts as changed.
            Assert.False(current.Equals(received));
        }

        [Fact]
        public void CriteriaChecker_ManagesByUsagePolicy_AndAlwaysManagesInvitations()
        {
            Email email = _addin.NewEmail();
            // Under the lock that a merge of the server's policy takes, so a merge left running
            // by an earlier test does not replace the settings this test sets.
            lock (ClientPolicy.Instance)
            {
                PolicySettings policy = ClientPolicy.Instance.Settings;

                policy.UsageRequired = USAGE_REQUIRED.AlWAYS;
                Assert.True(CriteriaChecker.MeetsCriteria(email, NewPackage(10, "a.txt")));
                // Under AlWAYS, a package of size 0 with no files is still not managed.
                Assert.False(CriteriaChecker.MeetsCriteria(email, NewPackage(0)));

                policy.UsageRequired = USAGE_REQUIRED.DONT_REQUIRE;
                Assert.False(CriteriaChecker.MeetsCriteria(email, NewPackage(10, "a.txt")));

                Package invitation = NewPackage(0);
                invitation.Settings.AccountInvitation = true;
                // An account invitation is managed even under DONT_REQUIRE.
                Assert.True(CriteriaChecker.MeetsCriteria(email, invitation));
            }
        }

        [Fact]
        public void CriteriaChecker_BasedOnPolicy_AnyEnabledLimitReachedManagesTheMessage()
        {
            Email email = _addin.NewEmail();
            // Under the lock that a merge of the server's policy takes, so a merge left running
            // by an earlier test does not replace the settings this test sets.
            lock (ClientPolicy.Instance)
            {
                PolicySettings policy = ClientPolicy.Instance.Settings;
                policy.UsageRequired = USAGE_REQUIRED.BASED_ON_POLICY;
                policy.NumberOfAttachmentsEnabled = false;
                policy.FileTypeEnabled = false;
                policy.TotalFileSizeEnabled = true;
                policy.TotalFileSize = 1;
                policy.TotalFileSizeUnit = FILE_SIZE_UNIT.MB;
                // The limit is reached at exactly 1,048,576 bytes; one byte fewer does not manage
                // the message.
                Assert.True(CriteriaChecker.MeetsCriteria(email, NewPackage(MB, "a.txt")));
                Assert.False(CriteriaChecker.MeetsCriteria(email, NewPackage(MB - 1, "a.txt")));

                policy.TotalFileSizeEnabled = false;
                policy.NumberOfAttachmentsEnabled = true;
                policy.NumberOfAttachments = 2;
                // Two attachments reach a limit of 2.
                Assert.True(CriteriaChecker.MeetsCriteria(email, NewPackage(10, "a.txt", "b.txt")));
                Assert.False(CriteriaChecker.MeetsCriteria(email, NewPackage(10, "a.txt")));

                policy.NumberOfAttachmentsEnabled = false;
                policy.FileTypeEnabled = true;
                policy.FileTypes = new[] { "pdf" };
                // "Report.PDF" matches "pdf" even though the case differs.
                Assert.True(CriteriaChecker.MeetsCriteria(email, NewPackage(10, "a.txt", "Report.PDF")));
                Assert.False(CriteriaChecker.MeetsCriteria(email, NewPackage(10, "a.txt")));

                // A managed message asked to carry the reply link when managed becomes a reply invitation.
                Package package = NewPackage(10, "Report.pdf");
                package.Settings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.WHEN_MANAGED;
                Assert.True(CriteriaChecker.MeetsCriteria(email, package));
                // The check also changes the package, setting ReplyInvitation on it.
                Assert.True(package.Settings.ReplyInvitation);
            }
        }

        [Fact]
        public void AddinState_EachDisablingFlagDisables_AndOnlyRealChangesAreReported()
        {
            // A state of its own, so that the running add-in does not react to these changes.
            var state = (AddinState)Activator.CreateInstance(typeof(AddinState), true);
            int changes = 0;
            state.StateChanged += delegate { changes++; };
            // A state that has just been created counts as disabled before any value is set.
            Assert.True(state.IsDisabled());

            state.State = ADDIN_STATE.NONE;
            Assert.False(state.IsDisabled());
            Assert.True(state.Reconnected());
            state.State = ADDIN_STATE.NONE;
            // The second assignment of NONE does not raise StateChanged, so the count stays at 1.
            Assert.Equal(1, changes);

            // Disconnected alone leaves the add-in enabled: its server-unavailable behaviour applies.
            state.State = ADDIN_STATE.DISCONNECTED;
            Assert.False(state.IsDisabled());
            foreach (var flag in new[] { ADDIN_STATE.NO_POLICY, ADDIN_STATE.VERSION_MISMATCH, ADDIN_STATE.SERVICES_UNAVAILABLE,
                                         ADDIN_STATE.LICENSE_UNAVAILABLE, ADDIN_STATE.IMPROPER_INITIALIZATION })
            {
                // Each flag is assigned on its own; each one alone has to disable the add-in.
                state.State = flag;
                Assert.True(state.IsDisabled(), flag.ToString());
            }
            Assert.True(state.IsConnected());
            Assert.False(state.Reconnected());
            Assert.False(state.VersionMismatch());
        }

        [Fact]
        public void ServiceClient_TimeoutFromTheSettings_DoublesAfterEachTimeout()
        {
            const string url = "https://{0}/svc/version";
            using (var settingsTimeout = new ServiceClient<VersionCompatibilityServiceClient, VersionCompatibilityService>(null, url))
            using (var ownTimeout = new ServiceClient<VersionCompatibilityServiceClient, VersionCompatibilityService>(TimeSpan.FromSeconds(3), url))
            {
                // Passing null takes the timeout from the registry value the fixture wrote, which
                // is 7 seconds.
                Assert.Equal(TimeSpan.FromSeconds(7), settingsTimeout.Client.Endpoint.Binding.SendTimeout);

                // false leaves the timeout unchanged; Ensure is called before the binding is read.
                settingsTimeout.AdjustCommunicationTimeout(false);
                settingsTimeout.Ensure();
                Assert.Equal(TimeSpan.FromSeconds(7), settingsTimeout.Client.Endpoint.Binding.SendTimeout);

                settingsTimeout.AdjustCommunicationTimeout(true);
                settingsTimeout.Ensure();
                ownTimeout.AdjustCommunicationTimeout(true);
                ownTimeout.Ensure();
                // After a timeout the value doubles, 7 to 14 seconds here and 3 to 6 for the
                // client's own timeout.
                Assert.Equal(TimeSpan.FromSeconds(14), settingsTimeout.Client.Endpoint.Binding.SendTimeout);
                Assert.Equal(TimeSpan.FromSeconds(6), ownTimeout.Client.Endpoint.Binding.SendTimeout);
            }
        }

        [Fact]
        public void Package_SerializeAndDeserialize_GiveBackThePackageAndItsSettings()
        {
            // The policy is set to 2 weeks while the package carries 3 days, so the check below
            // shows that the copy keeps the package's own setting.
            ClientPolicy.Instance.Settings.LinkExpiration = 2;
            ClientPolicy.Instance.Settings.LinkExpirationUnit = LINK_EXPIRATION_UNIT.WEEKS;
            Email email = _addin.NewEmail();
            Package copy = null;
            _addin.OnUi(() =>
            {
                // Non-ASCII characters and &, < and > have to survive the trip through the saved
                // package file.
                email.MailItem.Subject = "Quarterly report – 3 × <draft> & more";
                email.MailItem.HTMLBody = "<p>Figures</p>";
                var settings = new PackageSettings
                {
                    LinkExpiration = 3,
                    LinkExpirationUnit = LINK_EXPIRATION_UNIT.DAYS,
                    ReplyLinkIncluded = REPLY_LINK_INCLUDED.WHEN_MANAGED,
                    RequirePasswordForDownload = true,
                    Language = "de-DE"
                };
                DirectoryInfo folder = Workspace.Instance.CreatePackageFolder();
                var package = new Package(email, folder, settings, 1024)
                {
                    State = PACKAGE_STATE.PENDING_PACKAGE_UPLOAD,
                    Template = "<a href=\"${PickupPageLink}\">Files</a>",
                    Files = new[] { new PackageFile { Name = "Résumé 1.pdf", Path = Path.Combine(folder.FullName, "00000001"), Size = 42 } }
                };
                // Registered before Serialize and removed again within the same UI call, so the
                // package is not left in the workspace.
                Workspace.Instance.AddPackageFolder(folder, package);
                package.Serialize();
                // Deserialize reports success through its return value and hands back the rebuilt
                // package through copy.
                Assert.True(Package.Deserialize(folder, out copy));
                Workspace.Instance.RemovePackageFolder(package);
            });

            Assert.Equal(email.MailItem.Subject, copy.Subject);
            Assert.Equal("<a href=\"${PickupPageLink}\">Files</a>", copy.Template);
            Assert.Equal(PACKAGE_STATE.PENDING_PACKAGE_UPLOAD, copy.State);
            Assert.Equal("Résumé 1.pdf", copy.Files.Single().Name);
            // Only the end of the path is checked, not the whole path.
            Assert.EndsWith("00000001", copy.Files.Single().Path);
            Assert.Equal(Tuple.Create(3, LINK_EXPIRATION_UNIT.DAYS), Tuple.Create(copy.Settings.LinkExpiration, copy.Settings.LinkExpirationUnit));
            Assert.Equal(REPLY_LINK_INCLUDED.WHEN_MANAGED, copy.Settings.ReplyLinkIncluded);
            Assert.True(copy.Settings.RequirePasswordForDownload);
            Assert.Equal("de-DE", copy.Settings.Language);
        }

        [Fact]
        public void FileSizeTexts_AsThePolicyWritesThem_ReadBackAsTheirBytes()
        {
            // "value UNIT", as ClientPolicy, CriteriaChecker and MessageOptions build them.
            Assert.Equal(2L * 1024 * MB, IOUtils.FileSizeInBytesFromFormatted(string.Format("{0} {1}", 2, FILE_SIZE_UNIT.GB), false));
            Assert.Equal(500 * MB, IOUtils.FileSizeInBytesFromFormatted(string.Format("{0} {1}", 500L, FILE_SIZE_UNIT.MB), false));
            // A value without the space between number and unit is rejected with FormatException.
            Assert.Throws<FormatException>(() => IOUtils.FileSizeInBytesFromFormatted("500MB", false));

            // A server threshold in bytes becomes a whole number in the largest unit that keeps it exact.
            long size = 0;
            var unit = FILE_SIZE_UNIT.KB;
            // 3 × 1024 × 1,048,576 bytes is a whole number of GB, so it comes back as 3 GB.
            Assert.True(IOUtils.GetFormattedFileSizeParts(IOUtils.FormatFileSize(3 * 1024 * MB, false, false), ref size, ref unit));
            Assert.Equal(Tuple.Create(3L, FILE_SIZE_UNIT.GB), Tuple.Create(size, unit));
            // 1.5 MB is 1,572,864 bytes, which is not a whole number of MB, so it comes back as
            // 1,572,864 / 1024 = 1536 KB.
            Assert.True(IOUtils.GetFormattedFileSizeParts(IOUtils.FormatFileSize(MB + MB / 2, false, false), ref size, ref unit));
            Assert.Equal(Tuple.Create(1536L, FILE_SIZE_UNIT.KB), Tuple.Create(size, unit));
        }
    }
}
