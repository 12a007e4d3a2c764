using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.GUI;
using SharedAddin.GUI.Forms;
using SharedAddin.Log;
using SharedAddin.Resources.Processors;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Upload;
using SharedAddin.Util;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Processors
{
    /// <summary>
    /// The main preprocessing class which takes an Outlook message and determines 
    /// whether to manage it, managing it based on the behavior set by the server or user
    /// by default.
    /// </summary>
    public sealed class Preprocessor : AbstractProcessor, IDisposable
    {
        #region MEMBER FIELDS

        /// <summary>
        /// Package transfer manager used to begin uploading attachments in order they are created and submitted
        /// </summary>
        private readonly PackageTransferManager _packageTransferManager;

        /// <summary>
        /// The sole invoker for all service web methods
        /// </summary>
        private readonly ServiceMethodInvoker _serviceMethodInvoker;

        /// <summary>
        /// Server unavailable messagebox controling AskAgain whether or not to be shown again.
        /// </summary>
        private readonly MessageBoxYesNoCheck _mbServerUnavailable;

        // policies/settings

        /// <summary>
        /// Add-In settings
        /// </summary>
        private readonly AddinSettings _addinSettings;
        
        /// <summary>
        /// Server policy
        /// </summary>
        private readonly ServerPolicy _serverPolicy;
        
        /// <summary>
        /// Client policy
        /// </summary>
        private readonly ClientPolicy _clientPolicy;

        /// <summary>
        /// State of the addin and/or the server connection
        /// </summary>
        private readonly AddinState _addinState;

        /// <summary>
        /// The single workspace where all packages are saved to the local file system
        /// </summary>
        private readonly Workspace _workspace;

        private static object _padlock = new object();

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Preprocessor.
        /// </summary>
        /// <param name="pPackageTransferManager">
        /// PackageTransferManager
        /// </param>
        public Preprocessor(PackageTransferManager pPackageTransferManager)
            : base()
        {
            _serviceMethodInvoker = new ServiceMethodInvoker();
            _packageTransferManager = pPackageTransferManager;
            _workspace = Workspace.Instance;
            _addinState = AddinState.Instance;
            _addinSettings = AddinSettings.Instance;
            _clientPolicy = ClientPolicy.Instance;
            _serverPolicy = ServerPolicy.Instance;
            _mbServerUnavailable = new MessageBoxYesNoCheck(
                Resources.Processors.Preprocessor.ServerUnavailableCaption,
                Resources.Processors.Preprocessor.ServerUnavailableMessage,
                true
            );
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            _serviceMethodInvoker.Dispose();
        }

        /// <summary>
        /// Initiates preprocessing on a received message.
        /// </summary>
        /// <param name="pMailItem">
        /// Outlook.MailItem
        /// </param>
        public void InitiateProcessing(Outlook.MailItem pMailItem)
        {
            PackageSettings packageSettings = null;
            DirectoryInfo packageFolder = null;
            Package package = null;
            try
            {
                Email email = new Email(pMailItem);

                // Removing the tag will help us not reprocess emails if some error occurs during preprocessing and we
                // need to return the user somewhere.
                email.Properties.RemoveProperty(Entity.Properties.ProcessEmailTag);
                email.Save();

                // Settings are resolved first because IgnoreEmail depends on them, for example on
                // the invitation, reply link and secure message flags.
                GetPackageSettings(email, out packageSettings);
                if (!IgnoreEmail(email, packageSettings))
                {
                    // create package folder
                    packageFolder = _workspace.CreatePackageFolder();

                    // create package and persist to local file system
                    package = CreateClientSidePackage(email, packageFolder, packageSettings);

                    // persist the attachments asynchronously since this is the most resource-heavy step and
                    // COM objects wont be involved in background workers
                    PersistAttachmentsAsync(package, packageFolder, email.MailItem);
                }
                else
                {
                    // A null package means there is nothing on disk to remove; the email is only
                    // restored and re-sent.
                    HandleEmailNotManaged(email, null);
                }
            }
            catch (Exception ex)
            {
                // A failure here can happen before the folder or the package exists, so either of
                // them may still be null when passed on.
                HandleProcessingFailure(pMailItem, packageFolder, package, ex);
            }
        }

        /// <summary>
        /// Persists all an email's attachments to disk asynchronously.
        /// </summary>
        /// <param name="pPackage">
        /// The package for which to persist attachments.
        /// </param>
        /// <param name="pPackageFolder">
        /// The directory where to save persisted attachments.
        /// </param>
        /// <param name="pMailItem">
        /// The mail item that contains the attachments we need to serialize into the package folder.
        /// </param>
        public void PersistAttachmentsAsync(Package pPackage, DirectoryInfo pPackageFolder, Outlook.MailItem pMailItem)
        {
            Email email = new Email(pMailItem);
            // The session MAPI object, the EntryID and the StoreID are gathered on the calling
            // thread, so the background worker can reopen the item without using the caller's COM
            // objects.
            PersistAttachmentsParams args = GetPersistAttachmentsArgs(pPackage, email, pPackageFolder);
            var worker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = false
                };
            worker.DoWork += persistAttachmentsWorker_DoWork;
            worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Creates a package using the Package object as representation of the server-bound
        /// package and returns a status code response for the create package service method.
        /// </summary>
        /// <param name="pPackage">
        /// the service-bound package to be processed by the server.
        /// </param>
        /// <returns>
        /// The response after invoking the create package web service method.
        /// </returns>
        public ServiceResult CreateServerSidePackage(Package pPackage)
        {
            // The ping result is stored first, so that when the server is not connected the caller
            // receives that result without any create call being made.
            pPackage.Result = _addinState.PingServer();
            if (_addinState.IsConnected())
            {
                // Server policy overrides are applied to the settings just before the create call,
                // so the package sent to the server already reflects them.
                SetExpirationToServersIfStricter(pPackage);
                EnablePickupAuthenticationIfSetOnServer(pPackage);
                Log.Logger.Log.Info(string.Format(
                    "Using language '{0}' for email with subject '{1}'",
                    pPackage.Settings.Language, pPackage.Subject)
                );
                pPackage.Result = _serviceMethodInvoker.InvokeMethod(
                    _serviceMethodInvoker.CreatePackageDelegate,
                    new object[] { pPackage }
                );
                // This sets the state to PENDING_PACKAGE_UPLOAD on success, or to a creation state
                // on failure, before the result is returned.
                HandleCreatePackageResult(pPackage);
            }
            return pPackage.Result;
        }

        /// <summary>
        /// Restores all attachments associated with the email
        /// </summary>
        /// <param name="pMailItem">
        /// MailItem
        /// </param>
        /// <param name="pEmail">
        /// Email
        /// </param>
        /// <param name="pPackage">
        /// Package
        /// </param>
        /// <returns>
        /// True if the restore action succeeded; false otherwise
        /// </returns>
        public bool RestoreAttachments(Outlook.MailItem pMailItem, Email pEmail, Package pPackage)
        {
            bool ret = true;

            try
            {
                // If restoring fails, the email is reset and the user is told; false then stops
                // HandleEmailNotManaged from re-sending it.
                pEmail.Attachments.Restore();
            }
            catch (Exception ex)
            {
                ret = false;
                ResetEmail(ref pMailItem, pPackage, _packageTransferManager);
                OutlookMessageBox.ShowModal(
                    string.Format(
                        Resources.Processors.Preprocessor.AttachmentRestoreFailedMessage, 
                        ex.Message
                    ),
                    Resources.Processors.Preprocessor.AttachmentRestoreFailedCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation
                );
            }
            return ret;
        }

        /// <summary>
        /// Gets the intended package settings from the user at the time the email was sent
        /// and returns the PackageSettings found or not.
        /// </summary>
        /// <param name="pEmail"></param>
        /// <param name="pPackageSettings"></param>
        /// <returns>
        /// The retrieved intended processing settings of this message, if they exist
        /// </returns>
        public void GetPackageSettings(Email pEmail, out PackageSettings pPackageSettings)
        {
            // Falls back to default settings when none were stored. A detected language then
            // overrides the stored language, and the Office UI language is used only when no
            // language is set.
            pPackageSettings = SendOptions.GetPackageSettingsForEmail(pEmail);
            if (pPackageSettings == null)
            {
                Log.Logger.Log.Info("No package settings could be retreived");
                pPackageSettings = new PackageSettings();
            }
            if (pEmail.Properties.HasProperty(Entity.Properties.DetectedLanguage))
            {
                Log.Logger.Log.Info("Detected language");
                pPackageSettings.Language = pEmail.Properties.GetPropertyValue(Entity.Properties.DetectedLanguage);
            }
            if (string.IsNullOrEmpty(pPackageSettings.Language))
            {
                Log.Logger.Log.Info("DANGER: using default language");
                int langCode = Addin.Application.LanguageSettings.get_LanguageID(
                    Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI
                );
                // Converts the Office UI LCID into a culture name. For example, 1033 becomes
                // "en-US".
                pPackageSettings.Language = (new CultureInfo(langCode)).Name;
            }
        }

        #endregion

        #region PRIMARY HELPER METHODS

        /// <summary>
        /// Handles creation of the package that will be managed client-side, the local server to the
        /// user's machine and whose future recipient will be on the remote server.  Creates a package
        /// tag in the email and then creates the package.
        /// </summary>
        /// <param name="pEmail">
        /// The email to be managed for which to create the package.
        /// </param>
        /// <param name="pPackageFolder">
        /// The associated folder on the local file system the package will reside in.
        /// </param>
        /// <param name="pPackageSettings">
        /// Security settings for the email, e.g. secure reply, attachment redirect,
        /// email tracking, password protected package, language, secure message, etc.
        /// </param>
        /// <returns>
        /// The package that was created client-side to be managed.
        /// </returns>
        private Package CreateClientSidePackage(Email pEmail, DirectoryInfo pPackageFolder, PackageSettings pPackageSettings)
        {
            // The folder name serves as the package's GUID tag, which links the saved email to its
            // workspace folder.
            pEmail.Properties.CreateProperty(Entity.Properties.PackageGuidTag, pPackageFolder.Name);
            pEmail.Save();

            // The package starts as queued and pending file persistence. The worker clears Queued
            // once it actually begins.
            Package package = new Package(pEmail, pPackageFolder, pPackageSettings, GetSegmentSize())
                {
                    State = PACKAGE_STATE.PENDING_FILE_PERSISTENCE,
                    Queued = true
                };

            if (pPackageSettings.IsSecureMessage == SEND_SECURE.YES)
            {
                // The email is saved before the body is cleared, so the cleared body of a secure
                // message is not part of that save.
                pEmail.Save();
                pEmail.MailItem.Body = "";
                Logger.Log.Info("Secure Package Complete (Preprocessor.cs) - MailItem.Body cleared");
            }

            package.UpdateDisplayStatus();
            package.Serialize();
            // The folder is registered only after the package has been serialized, so the
            // workspace never holds a folder that has no package file.
            _workspace.AddPackageFolder(pPackageFolder, package);
            return package;
        }

        /// <summary>
        /// Gathers the arguments needed to persist an email's attachments in the background.
        /// </summary>
        /// <param name="pPackage">
        /// The package containing all data as it would be sent to the server, e.g. message headers,
        /// file paths, alerts, expiration, debug settings, etc ...
        /// </param>
        /// <param name="pEmail">
        /// The message containing the attachments to be persisted to the local file system.
        /// </param>
        /// <param name="pPackageFolder">
        /// The directory containing the persisted email's attachments.
        /// </param>
        private PersistAttachmentsParams GetPersistAttachmentsArgs(Package pPackage, Email pEmail,
            DirectoryInfo pPackageFolder)
        {
            // WithComCleanup releases the session and the parent folder once the IDs have been
            // read. The values copied into the params stay valid after that.
            using (var session = Addin.Application.Session.WithComCleanup())
            using (var folder = ((Outlook.MAPIFolder)pEmail.MailItem.Parent).WithComCleanup())
            {
                return new PersistAttachmentsParams(
                    pPackageFolder,
                    session.Resource.MAPIOBJECT,
                    pEmail.MailItem.EntryID,
                    folder.Resource.StoreID,
                    pPackage,
                    pEmail
                );
            }
        }

        /// <summary>
        /// Persists an email's attachments to the local file system and handles any copying
        /// to the file system.
        /// </summary>
        private void persistAttachmentsWorker_DoWork(object pSender, DoWorkEventArgs pEventArgs)
        {
            PersistAttachmentsParams args = pEventArgs.Argument as PersistAttachmentsParams;
            DirectoryInfo packageFolder = args.PackageFolder;
            Package package = args.Package;
            Email email = args.Email;
            // Locking on the folder object serializes work for a single package. It does not stop
            // two different packages from being processed at the same time.
            lock (packageFolder)
            {
                try
                {
                    package.Queued = false;
                    package.Serialize();
                    // Attachments are written to disk first so that the package has its Files and
                    // Size before ProcessEmail checks size limits and file types against them.
                    PersistAttachments(email, package, packageFolder, args.MailItemEntryId, args.MailItemStoreId,
                        args.SessionMapiObject);
                    ProcessEmail(email, package);
                }
                catch (Exception ex)
                {
                    var extEx = ex as COMException;
                    // Only an E_UNEXPECTED COM error is logged and left alone, with no reset of
                    // the email and no user message; every other failure restores the email
                    // through HandleProcessingFailure.
                    if (extEx != null && extEx.ErrorCode == -2147418113)
                    {
                        Logger.Log.Error("E_UNEXPECTED COM exception occurred, recovery thread will retry", ex);
                    }
                    else
                    {
                        HandleProcessingFailure(email.MailItem, packageFolder, package, ex);
                    }
                }
                finally
                {
                    // Runs whether or not processing succeeded. It releases the COM reference held
                    // through the worker's Email, so email.MailItem must not be used on this path
                    // after this line.
                    email.MailItem.ReleaseComObject();
                }
            }
        }

        /// <summary>
        /// Save all attachments to disk.
        /// </summary>
        private void PersistAttachments(Email pEmail, Package pPackage, DirectoryInfo pPackageFolder, string pMailItemEntryId, 
            string pStoreId, object pSessionMapiObject)
        {
            List<PackageFile> attachments = new List<PackageFile>();
            List<int> embeddedAttachmentsIndexes = new List<int>();

            // Persist fills both lists in place: the persisted package files and the indexes of
            // embedded attachments.
            pEmail.Attachments.Persist(
                pPackage, pPackageFolder, pMailItemEntryId, pStoreId, pSessionMapiObject,
                attachments, embeddedAttachmentsIndexes);

            if (attachments.Count > 0)
            {
                // Size is added onto any existing value rather than reset, so each persisted file
                // is counted once. For example, files of 2 and 3 bytes add 5.
                pPackage.Files = new PackageFile[attachments.Count];
                for (int i = 0; i < attachments.Count; i++)
                {
                    pPackage.Files[i] = attachments[i];
                    pPackage.Size += pPackage.Files[i].Size;
                }
                // copy files if they are below the surrogate threshold after the embedded
                // attachments were persisted, since we do not want them copied.
                pEmail.Attachments.CopyFilesBelowSurrogateThreshold(attachments, pPackageFolder);
            }

            // Lock the package files after they are persisted rather than earlier in case
            // a COM exception occurs during attachment persistence due to the attachment
            // not being available to be persisted
            _workspace.LockPackageFiles(pPackage);

            // EmbeddedAttachmentIndexes stays untouched when there are no embedded attachments, so
            // it can remain null.
            if (embeddedAttachmentsIndexes.Count > 0)
            {
                pPackage.EmbeddedAttachmentIndexes = embeddedAttachmentsIndexes.ToArray();
            }
        }

        /// <summary>
        /// Handles all logic needed to determine whether a message meets the requirements
        /// to have its attachments surrogated and then creates a package on the server.
        /// </summary>
        /// <param name="pEmail">
        /// The email representing the message to be managed.
        /// </param>
        /// <param name="pPackage">
        /// The Package to be transported to the server.
        /// </param>
        private void ProcessEmail(Email pEmail, Package pPackage)
        {
            ServiceResult result = new ServiceResult();
            bool validPackage = false;
            bool metCriteria = false;
            

            // The criteria and validity checks run on the UI thread through Send, because they
            // read COM objects and may show modal dialogs. Send blocks, so metCriteria and
            // validPackage are set before they are read below.
            Addin.SyncContext.Send((a) =>
                {
                    metCriteria = CheckCriteria(pEmail, pPackage);
                    validPackage = ValidPackage(pEmail, pPackage, metCriteria);

                    if (validPackage)
                    {
                        if (metCriteria)
                        {
                            pPackage.SetExpandedRecipients(pEmail);
                            pPackage.SetSender(pEmail);
                        }
                        else
                        {
                            HandleEmailNotManaged(pEmail, pPackage);
                        }
                    }
                }, null
            );
            // The lambda captures the variable result rather than its current value, so it reads
            // the value assigned by CreatePackageOnServer later on.
            SendOrPostCallback handleCompletion = (a) => CreatePackageComplete(pEmail, pPackage, result);

            // A package that failed validation, or whose email did not meet the criteria, is never
            // created on the server. Those cases were already reset or released inside the UI
            // callback.
            if (metCriteria)
            {
                if (validPackage)
                {
                    // The static padlock lets only one server package creation and its completion
                    // handling run at a time across all Preprocessor instances. This keeps
                    // concurrent workers from creating packages in parallel.
                    lock (_padlock)
                    {
                        result = CreatePackageOnServer(pPackage);
                        // Completion runs on the UI thread while the padlock is still held, so a
                        // second package cannot begin creation until this one has been handed to
                        // the transfer manager or reset.
                        Addin.SyncContext.Send(handleCompletion, null);
                    }
                }
            }
        }

        /// <summary>
        /// This wrapper exists only to log the criteria outcome. The decision itself comes from
        /// CriteriaChecker.
        /// </summary>
        private bool CheckCriteria(Email pEmail, Package pPackage)
        {
            if (CriteriaChecker.MeetsCriteria(pEmail, pPackage))
            {
                Logger.Log.Info("Email meets criteria to be managed");
                return true;
            }
            Logger.Log.Info("Email doesn't meet criteria to be managed");
            return false;
        }

        private ServiceResult CreatePackageOnServer(Package pPackage)
        {
            // Indicate that we are sending, so that multiple successful sendies do not occur if the client
            // appears to hang occassionally.
            pPackage.State = PACKAGE_STATE.PENDING_PACKAGE_CREATION;
            pPackage.View.UpdateView();
            pPackage.View.DisplayView(true);

            pPackage.Serialize();
            
            ServiceResult result = CreateServerSidePackage(pPackage);
            if (result.IsPolicyFailure())
            {
                // After a policy refusal, the policy is fetched again so that HandlePolicyFailure
                // compares against the server's current settings.
                _serverPolicy.GetPolicyFromServer();
            }

            // Serialized again so that the state set by HandleCreatePackageResult is saved.
            pPackage.Serialize();

            return result;
        }

        private void CreatePackageComplete(Email pEmail, Package pPackage, ServiceResult pResult)
        {
            if (ServiceResult.WebServiceResultOk(pResult))
            {
                _packageTransferManager.TransferPackage(pPackage);
            }
            else
            {
                // For account invitations, connectivity failures are not treated as
                // server-unavailable. They fall through with no handling here.
                if (pResult.IsConnectivityIssue() && !pPackage.Settings.AccountInvitation)
                {
                    HandleServerUnavailable(pEmail, pPackage);
                }
                else if (pResult.IsPolicyFailure())
                {
                    HandlePolicyFailure(pEmail, pPackage);
                }
            }
        }

        private void HandleProcessingFailure(Outlook.MailItem pMailItem, DirectoryInfo pPackageFolder, Package pPackage,
            Exception pException)
        {
            Logger.Log.Error("A processing exception has occurred; attempting to handle it", pException);
            // All recovery runs on the UI thread, because it resets COM items and shows dialogs.
            SendOrPostCallback callback = (a) =>
            {
                try
                {
                    if (SpecializedExceptionHandler.ServerObjectCountExceeded(pException))
                    {
                        ResetEmail(ref pMailItem, pPackage, _packageTransferManager);
                    }
                    else
                    {
                        ResetEmail(ref pMailItem, pPackage, _packageTransferManager);
                        HandleGeneralPreprocessingFailure(pMailItem, pPackageFolder, pPackage, pException);
                    }
                } 
                catch (Exception ex)
                {
                    Logger.Log.Error("Handling preprocessing failure", ex);
                    // If recovery itself throws, the last-resort handler receives the package,
                    // which may be null.
                    SpecializedExceptionHandler.LastResortExceptionHandler(pPackage);
                }
            };
            Addin.SyncContext.Send(callback, null);
        }

        private void HandleGeneralPreprocessingFailure(Outlook.MailItem pMailItem, DirectoryInfo pPackageFolder,
            Package pPackage, Exception pException)
        {
            string message = Resources.Processors.Preprocessor.PreprocessingFailureMessage;
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            string exceptionMessage = string.Empty;
            Logger.Log.Error(string.Format("Preprocessing email with subject \"{0}\"", pMailItem.Subject), pException);
            // Only a MemberAccessException adds its message to the dialog text. Any other
            // exception inserts an empty string.
            if (pException is MemberAccessException)
            {
                exceptionMessage = string.Format("({0}) ", pException.Message);
            }

            lock (_serverPolicy)
            {
                // The Yes/No choice to send without management is offered only when the server
                // policy's unavailable behavior differs from the enum default.
                if (_serverPolicy.Settings.ServerUnavailableBehavior != default(SERVER_UNAVAILABLE))
                {
                    message = string.Format("{0}  {1}",
                        message,
                        Resources.Processors.Preprocessor.PreprocessingFailureMessageBoxMessage);
                    buttons = MessageBoxButtons.YesNo;
                }
            }

            DialogResult result = OutlookMessageBox.ShowModal(
                string.Format(message, exceptionMessage),
                Resources.Processors.Preprocessor.PreprocessingFailureCaption,
                buttons,
                MessageBoxIcon.Error
            );
            if (result == DialogResult.Yes)
            {
                // Yes means the user chose to send the message unmanaged. A new Email wrapper is
                // created because the reset may have changed pMailItem.
                HandleEmailNotManaged(new Email(pMailItem), null);
            }
        }

        /// <summary>
        /// Handles a package creation refused by the server because invitations are disabled by its policy.
        /// </summary>
        /// <param name="pEmail">
        /// The email that will not be sent.
        /// </param>
        /// <param name="pPackage">
        /// The package that will not be sent.
        /// </param>
        private void HandlePolicyFailure(Email pEmail, Package pPackage)
        {
            Outlook.MailItem mailItem = pEmail.MailItem;
            bool accountInvitesEnabled = false;
            bool replyLinkEnabled = false;
            string message = string.Empty;

            lock (_serverPolicy)
            {
                accountInvitesEnabled = _serverPolicy.Settings.AccountInvitesEnabled;
                replyLinkEnabled = _serverPolicy.Settings.ReplyLinkEnabled;
            }

            // The cases are checked in order: both invitation types disabled, then account invites
            // only, then reply links only. Only the first matching case changes settings and sets
            // the message.
            if (!accountInvitesEnabled && !replyLinkEnabled && pPackage.IsInvite())
            {
                message = Resources.Processors.Preprocessor.InvitesDisabledMessage;
                pPackage.Settings.AccountInvitation = false;
                pPackage.Settings.ReplyInvitation = false;
                pPackage.Settings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
            }
            else if (!accountInvitesEnabled && pPackage.Settings.AccountInvitation)
            {
                message = Resources.Processors.Preprocessor.AccountInvitesDisabledMessage;
                pPackage.Settings.AccountInvitation = false;
            }
            else if (!replyLinkEnabled && pPackage.Settings.ReplyInvitation)
            {
                message = Resources.Processors.Preprocessor.ReplyInvitesDisabledMessage;
                pPackage.Settings.ReplyInvitation = false;
                pPackage.Settings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
            }

            // An empty message means no policy case matched. In that case the email is left as it
            // is, with no reset and no prompt.
            if (!string.IsNullOrEmpty(message))
            {
                ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                message = string.Format("{0}  {1}", message,
                    Resources.Processors.Preprocessor.InvitesDisabledCommonMessage);
                OutlookMessageBox.ShowModal(
                    message,
                    Resources.Processors.Preprocessor.InvitesDisabledCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation
                );
            }
        }

        /// <summary>
        /// Determines whether the email should be left alone by the add-in.
        /// </summary>
        /// <param name="pEmail">
        /// The email being sent.
        /// </param>
        /// <param name="pPackageSettings">
        /// The intended processing settings of the email.
        /// </param>
        /// <returns>
        /// True if the email should not be managed; false otherwise.
        /// </returns>
        private bool IgnoreEmail(Email pEmail, PackageSettings pPackageSettings)
        {
            using (var attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                // An email with no attachments is still processed when it is an account
                // invitation, always includes a reply link, or is marked secure.
                if (attachments.Resource.Count == 0 &&
                    !pPackageSettings.AccountInvitation &&
                    pPackageSettings.ReplyLinkIncluded != REPLY_LINK_INCLUDED.ALWAYS &&
                    pPackageSettings.IsSecureMessage != SEND_SECURE.YES)
                {
                    Logger.Log.Info("Not processing email since the email has no attachments and is not an invitation and is not a secure message");
                    return true;
                }
            }

            // Account invitations are still processed when the add-in is disabled or the client
            // policy has not been applied.
            if (_addinState.IsDisabled() || !_clientPolicy.PolicyApplied)
            {
                if (!pPackageSettings.AccountInvitation)
                {
                    Logger.Log.Info("Not processing email since the addin is disabled and the email is not an account invitation");
                    return true;
                }
            }

            // A rich-text message is skipped unless conversion is enforced, except when it is an
            // account invitation.
            if (pEmail.Body.GetFormat() == Outlook.OlBodyFormat.olFormatRichText &&
                !EnforceRichTextConversion() &&
                !pPackageSettings.AccountInvitation)
            {
                Logger.Log.Info("Not processing rich-text message since the enforce rich text conversion setting is off");
                return true;
            }

            return false;
        }

        private bool ValidPackage(Email pEmail, Package pPackage, bool pMetCriteria)
        {
            Outlook.MailItem mailItem = pEmail.MailItem;

            string[] excludedFileTypes = null;
            string[] attachmentExcludedTypes = null;
            string[] missingFiles;

            bool isValid = true;

            decimal maxPackageSize = GetMaxPackageSize();
            bool fileTypesEnabled = ExcludedFileTypesEnabled();
            if (fileTypesEnabled)
            {
                excludedFileTypes = GetExcludedFileTypes();
                attachmentExcludedTypes = pEmail.Attachments.FindExcludedTypes(excludedFileTypes);
            }

            // The checks run in priority order: missing files, modified files, size, format, and
            // then excluded types. Only the first failure is reported, and each failing branch
            // resets the email.
            if (!pPackage.VerifyFilesExist(out missingFiles))
            {
                // notify the sender that their attachments are missing/incorrect
                string missingFilesList = string.Join(", ", missingFiles);
                OutlookMessageBox.ShowModal(
                    string.Format(Resources.Processors.Preprocessor.AttachmentsMissingMessage, missingFilesList),
                    Resources.Processors.Preprocessor.AttachmentsMissingCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);

                // allow the user to edit their attachments before sending
                ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                isValid = false;
            }
            else if (!pPackage.VerifyFilesUnmodified(pEmail, out missingFiles))
            {
                // notify the sender that their attachments are missing/incorrect
                string missingFilesList = string.Join(", ", missingFiles);
                DialogResult result = OutlookMessageBox.ShowModal(
                    string.Format(Resources.Processors.Preprocessor.AttachmentsModifiedMessage, missingFilesList),
                    Resources.Processors.Preprocessor.AttachmentsModifiedCaption,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation);
                if (result == DialogResult.No)
                {
                    // If the user declines, the stored last-modified marker is removed from the
                    // attachments so the comparison starts fresh on the next send.
                    pEmail.Attachments.RemoveProperty("http://schemas.microsoft.com/mapi/string/{09219511-764E-408c-8144-DD7293B9DA13}/MailExpressLastModified");
                }
                // Yes accepts the modified files and continues. No resets the email so it can be
                // edited.
                isValid = result == DialogResult.Yes;
                if (!isValid)
                {
                    ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                }
            }
            else if (pMetCriteria && pPackage.Size > maxPackageSize)
            {
                // warn sender that attachments are too large
                string maxPackageSizeLabel = IOUtils.FormatFileSize(maxPackageSize, true, true);
                OutlookMessageBox.ShowModal(
                    string.Format(Resources.Processors.Preprocessor.MaxPackageSizeReachedMessage, maxPackageSizeLabel),
                    Resources.Processors.Preprocessor.MaxPackageSizeReachedCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation
                );

                // allow the user to edit their attachments before sending
                ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                isValid = false;
            }
            else if (!pPackage.AcceptableEmailFormat(pMetCriteria))
            {
                string url = HelpGuide.GetReference(HelpGuide.ARTICLE.CHANGING_THE_MESSAGE_FORMAT);
                MessageBoxLink messageBox = new MessageBoxLink(
                    Resources.Processors.Preprocessor.MessageInRichText,
                    Resources.Processors.Preprocessor.MessageInRichTextCaption,
                    Resources.Processors.Preprocessor.ChangeEmailFormatLinkText,
                    url
                );
                messageBox.Show();

                // allow the user to edit their attachments before sending
                ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                isValid = false;
            }
            else if (pMetCriteria)
            {                
                if (fileTypesEnabled)
                {
                    if (attachmentExcludedTypes != null && attachmentExcludedTypes.Length > 0)
                    {
                        // This sorts the policy's shared excluded-types array in place, not a copy
                        // of it.
                        Array.Sort(excludedFileTypes, StringComparer.InvariantCulture);
                        string excludedFileTypesList = string.Join(", ", excludedFileTypes);
                        // When the message would be too large even with surrogates, sending
                        // unmanaged is not offered. The user is told and the email is reset.
                        if (this.MessageSizeExceedsLimit(pEmail, pPackage))
                        {
                            string message = string.Format(
                                Resources.Processors.Preprocessor.FileTypeNotAllowedMessage,
                                pEmail.MailItem.Subject,
                                excludedFileTypesList
                                );
                            OutlookMessageBox.ShowModal(
                                message,
                                Resources.Processors.Preprocessor.FileTypeNotAllowedCaption,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation
                                );

                            ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                        }
                        else
                        {
                            string message = string.Format(
                                Resources.Processors.Preprocessor.FileTypeNotAllowedMessageOption,
                                pEmail.MailItem.Subject,
                                excludedFileTypesList
                                );
                            var ynokMessageBox = new MessageBoxYesNoCheck(
                                Resources.Processors.Preprocessor.FileTypeNotAllowedCaption, message, false
                                );
                            var result = ynokMessageBox.Show();
                            if (result == DialogResult.Yes)
                            {
                                HandleIgnoredEmail(pEmail, pPackage, true);
                            }
                            else
                            {
                                ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                            }
                        }
                        // An excluded type always makes the package invalid, even when the user
                        // chose to send the message unmanaged.
                        isValid = false;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Handles a situation where the server is unavailable.
        /// </summary>
        /// <param name="pEmail">
        /// The email that will not be sent.
        /// </param>
        /// <param name="pPackage">
        /// The package that will not be sent.
        /// </param>
        private void HandleServerUnavailable(Email pEmail, Package pPackage)
        {
            bool ignoreEmail = false;
            bool promptUser = false;
            lock (_clientPolicy)
            {
                // Both flags are read under one lock, so they come from the same setting. At most
                // one of them is true.
                ignoreEmail = _clientPolicy.Settings.ServerUnavailableBehavior == SERVER_UNAVAILABLE.SEND;
                promptUser = _clientPolicy.Settings.ServerUnavailableBehavior == SERVER_UNAVAILABLE.PROMPT;
            }

            if (promptUser)
            {
                // The dialog may overwrite ignoreEmail with the user's choice.
                DisplayServerUnavailableDialog(ref ignoreEmail);
            }

            if (ignoreEmail)
            {
                HandleIgnoredEmail(pEmail, pPackage, promptUser);
            }
        }

        /// <summary>
        /// Handles the situation where the email was ignored by the user and therefore
        /// will not be processed managed by the addin.
        /// </summary>
        /// <param name="pEmail">
        /// The email to send
        /// </param>
        /// <param name="pPackage">
        /// The package for the email
        /// </param>
        ///
        /// <param name="pPromptUser">
        /// Whether to prompt the user or not
        /// </param>
        private void HandleIgnoredEmail(Email pEmail, Package pPackage, bool pPromptUser)
        {
            // An email too large to send with its surrogate files included stays unsent. The
            // notice is shown only when the user was prompted.
            if (MessageSizeExceedsLimit(pEmail, pPackage))
            {
                Logger.Log.Info("Message size too large to send without Mail Express");
                if (pPromptUser)
                {
                    OutlookMessageBox.ShowModal(
                        Resources.Processors.Preprocessor.AttachmentSizeExceededMessage,
                        Resources.Processors.Preprocessor.AttachmentSizeExceededCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                }
            }
            else
            {
                HandleEmailNotManaged(pEmail, pPackage);
            }
        }

        /// <summary>
        /// Does size of message with surrogate attachments exceed the max message size setting in the clients policy
        /// </summary>
        /// <param name="pEmail">
        /// The email.
        /// </param>
        /// <param name="pPackage">
        /// The Package to be transported to the server.
        /// </param>
        /// <returns></returns>
        private bool MessageSizeExceedsLimit(Email pEmail, Package pPackage)
        {
            long aggregateSurrogatesize = GetAggregateSurrogateSize(pPackage);
            long maxMessageSize = GetMaxMessageSize();
            // For example, with an item of 1,000 bytes, surrogate files totalling 500 bytes and a
            // maximum of 1,200, the limit is exceeded.
            return pEmail.MailItem.Size + aggregateSurrogatesize > maxMessageSize;
        }

        /// <summary>
        /// Sums the sizes of all package files that are or were surrogates.
        /// </summary>
        /// <param name="pPackage">
        /// The Package to be transported to the server.
        /// </param>
        private long GetAggregateSurrogateSize(Package pPackage)
        {
            // This includes files that were surrogates before they were restored, so the sum
            // reflects the size once restored.
            IEnumerable<long> surrogateSizes = pPackage.Files
                .Where(f => f.IsSurrogate || f.WasSurrogate)
                .Select(f => f.Size);
            return surrogateSizes.Sum();
        }

        /// <summary>
        /// In case recipients are added after the email has been moved to spool, handle
        /// special cases where package was not created.
        /// </summary>
        /// <param name="pEmail">
        /// The email that will not be sent.
        /// </param>
        /// <param name="pPackage">
        /// The package that will not be sent.
        /// </param>
        private void HandleEmailNotManaged(Email pEmail, Package pPackage)
        {
            // Stored send options are removed so that a re-sent email is not matched against them
            // again.
            SendOptions.RemovePackageSettingsForEmail(pEmail);

            // A rich-text email that still holds surrogate attachments is reset and not re-sent.
            if (pEmail.Body.GetFormat() == Outlook.OlBodyFormat.olFormatRichText && 
                !EnforceRichTextConversion() &&
                pEmail.Attachments.HasSurrogate())
            {
                HandleDisallowedRichTextMessage(pEmail.MailItem, pPackage);
            }
            else if (RestoreAttachments(pEmail.MailItem, pEmail, pPackage))
            {
                HandleRestoredEmail(pEmail, pPackage);
            }
        }

        private void HandleDisallowedRichTextMessage(Outlook.MailItem pMailItem, Package pPackage)
        {
            ResetEmail(ref pMailItem, pPackage, _packageTransferManager);
            OutlookMessageBox.ShowModal(
                Resources.Processors.Preprocessor.RtfEmailWithSurrogateAttachmentMessage,
                Resources.Processors.Preprocessor.RtfEmailWithSurrogateAttachmentCaption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }

        private void HandleRestoredEmail(Email pEmail, Package pPackage)
        {
            // This is needed when a processed email is sent to an unmanagable recipient.
            pEmail.Properties.CreateProperty(Entity.Properties.IgnoreEmailTag, "true");
            pEmail.Properties.RemoveProperty(Entity.Properties.ProcessEmailTag);
            pEmail.Properties.RemoveProperty(Entity.Properties.PackageGuidTag);
            pEmail.Save();

            // The local package is removed before re-sending, because the email now leaves
            // unmanaged.
            RemovePackage(pPackage, _packageTransferManager);

            // Finally re-send
            SendEmail(pEmail, pPackage);
        }

        #endregion

        #region MISC

        private string[] GetExcludedFileTypes()
        {
            string[] excludedFileTypes;
            lock (_serverPolicy)
            {
                excludedFileTypes = _serverPolicy.Settings.ExcludedFileTypes;
            }
            return excludedFileTypes;
        }

        private bool ExcludedFileTypesEnabled()
        {
            bool enabled;
            lock (_serverPolicy)
            {
                enabled = _serverPolicy.Settings.ExcludedFileTypeEnabled;
            }
            return enabled;
        }

        private long GetMaxMessageSize()
        {
            long maxMessageSize;
            lock (_serverPolicy)
            {
                maxMessageSize = _serverPolicy.Settings.MaxMessageSize;
            }
            return maxMessageSize;
        }

        private decimal GetMaxPackageSize()
        {
            decimal maxPackageSize;
            lock (_serverPolicy)
            {
                if (_serverPolicy.Settings.MaxPackageSizeEnabled)
                {
                    maxPackageSize = _serverPolicy.Settings.MaxPackageSize;
                }
                else
                {
                    maxPackageSize = Package.MaxPackageSizeInBytesAllowed;
                }
            }
            return maxPackageSize;
        }

        private void DisplayServerUnavailableDialog(ref bool pIgnoreEmail)
        {
            DialogResult result = DialogResult.None;
            bool askAgain = true;

            result = _mbServerUnavailable.Show();

            askAgain = _mbServerUnavailable.AskAgain();
            // No maps to sending the email unmanaged. Yes and Cancel leave it unsent.
            pIgnoreEmail = result == DialogResult.No;
            if (result != DialogResult.Cancel && !askAgain)
            {
                // This relies on the enum's underlying values: Yes maps to 0 and No maps to 1. The
                // choice is saved only when the user unchecked "ask again" and did not cancel.
                SERVER_UNAVAILABLE behavior = (SERVER_UNAVAILABLE) (result == DialogResult.Yes ? 0 : 1);
                lock (_clientPolicy)
                {
                    _clientPolicy.Settings.ServerUnavailableBehavior = behavior;
                    _clientPolicy.Serialize();
                }
            }
        }

        /// <summary>
        /// Server may issue application error if package was unrecoverable. Package attributes could also
        /// be set that are not acceptable. Handle the result from server and take corrective action if
        /// needed such as leaving item in the Outbox so another attempt can be made or recreate a new package
        /// with a combination of the previous attributes and new overrides to continue sending
        /// </summary>
        private void HandleCreatePackageResult(Package pPackage)
        {
            // The upload state is set first. It is replaced with an unrecoverable or creation
            // state only when the server result is not OK.
            pPackage.State = PACKAGE_STATE.PENDING_PACKAGE_UPLOAD;
            if (!ServiceResult.WebServiceResultOk(pPackage.Result))
            {
                string displayStatus = pPackage.Result.GetDisplayStatus();

                Log.Logger.Log.Error(string.Format("Creating package {0}", displayStatus));

                // The error count is updated before IsPackageUnrecoverable runs, so that check
                // sees the current failure.
                _packageTransferManager.UpdateTransmissionErrorCount(pPackage, true);
                if (IsPackageUnrecoverable(pPackage))
                {
                    pPackage.State = PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
                }
                else
                {
                    pPackage.State = PACKAGE_STATE.PENDING_PACKAGE_CREATION;
                }

            }
            pPackage.View.UpdateView();
        }

        /// <summary>
        /// Set expiration settings to the server enforced time period only if its more strict than client.
        /// </summary>
        /// <param name="pPackage">The package to be transported to the server</param>
        private void SetExpirationToServersIfStricter(Package pPackage)
        {
            TimeSpan serverTimeSpan;
            lock (_serverPolicy)
            {
                serverTimeSpan = ClientPolicy.GetLinkExpirationTimeSpan(_serverPolicy.Settings.LinkExpiration,
                    _serverPolicy.Settings.LinkExpirationUnit,
                    pPackage.Settings.LinkExpiration,
                    pPackage.Settings.LinkExpirationUnit);
                // The server's value replaces the client's only when the computed span is
                // positive. A zero or negative span leaves the client settings unchanged.
                if (_serverPolicy.Settings.LinkExpirationEnabled &&
                    serverTimeSpan.Ticks > 0)
                {
                    pPackage.Settings.LinkExpirationEnabled = true;
                    pPackage.Settings.LinkExpiration = _serverPolicy.Settings.LinkExpiration;
                    pPackage.Settings.LinkExpirationUnit = _serverPolicy.Settings.LinkExpirationUnit;
                }
            }
        }

        /// <summary>
        /// Recipient authentication is required for web sender if server is configured to set it and client did not.
        /// </summary>
        /// <param name="pPackage">The package to be transported to the server</param>
        private void EnablePickupAuthenticationIfSetOnServer(Package pPackage)
        {
            lock (_serverPolicy)
            {
                // This only ever turns authentication on. A client setting that is already true is
                // never cleared here.
                if (_serverPolicy.Settings.PickupAuthentication)
                {
                    pPackage.Settings.PickupAuthentication = true;
                }
            }
        }

        /// <summary>
        /// Send the email and recover from COM errors if any occur.
        /// </summary>
        /// <param name="pEmail"></param>
        /// <param name="pPackage"></param>
        private void SendEmail(Email pEmail, Package pPackage)
        {
            Outlook.MailItem mailItem = pEmail.MailItem;

            try
            {
                pEmail.Send();
            }
            catch (COMException ce)
            {
                // If for some reason Outlook can't send the email, move the
                // email back to the Outbox so that a user can retry send
                if (ce.ErrorCode == -2147467260)
                {
                    ResetEmail(ref mailItem, pPackage, _packageTransferManager);
                }
            }
        }

        private bool EnforceRichTextConversion()
        {
            bool enforce;
            lock (_clientPolicy)
            {
                enforce = _clientPolicy.Settings.EnforceRichTextConversion;
            }
            return enforce;
        }

        private int GetSegmentSize()
        {
            // The segment size is read under the settings lock and becomes the package's upload
            // chunk size.
            int retval;
            lock (_addinSettings)
            {
                retval = _addinSettings.UploadChunkSize;
            }
            return retval;
        }

        #endregion
    }
}
