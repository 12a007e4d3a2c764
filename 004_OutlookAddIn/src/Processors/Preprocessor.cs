/*
 * Turns an outgoing Outlook mail item into a local package and drives it through the server
 * workspace steps. InitiateProcessing runs on the calling thread: it prepares the email, creates a
 * package folder and package, then hands off to a BackgroundWorker. The worker persists the
 * attachments and checks the send criteria on the add-in's synchronization context. If the
 * criteria are met, it runs InitiateWorkspace, UploadPackage and CommitWorkspace in that order,
 * each step calling the next only on success. Every step records its state on the package and
 * serializes it through UpdatePackageState. On failure the email is reset and a modal message is
 * shown; on the unmanaged path the original attachments are restored, the email is tagged as
 * ignored and it is sent directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Log;
using OutlookAddIn.Service;
using OutlookAddIn.Service.DTO.Workspace;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;

namespace OutlookAddIn.Processors
{
    /// <summary>
    /// Orchestrates preprocessing activities. This is intended to execute in a background 
    /// thread so that the Outlook application thread isn't blocked in cases where we must 
    /// communicate with the server. 
    /// </summary>
    [SuppressMessage("ReSharper", "ParameterHidesMember")]
    public sealed class Preprocessor : AbstractProcessor, IPreprocessor
    {
        #region Member Variables

        /// <summary>
        /// Built once in the constructor. Its "ask again" checkbox lets
        /// DisplayServerUnavailableDialog write the user's choice into the client policy so the
        /// prompt can be skipped later.
        /// </summary>
        private readonly MessageBoxYesNoCheck _mbServerUnavailable;
        private readonly IAddinSettings _addinSettings;
        private readonly IServerPolicy _serverPolicy;
        private readonly IClientPolicy _clientPolicy;
        private readonly IAddinState _addinState;
        private readonly IPackageViewer _packageViewer;
        private readonly IHttpService _httpService;
        private readonly IDisplayStatus _displayStatus;
        private readonly IPostprocessor _postProcessor;
        private readonly ISendOptions _sendOptions;
        private readonly IOutlookMessageBox _outlookMessageBox;

        #endregion Member Variables

        #region Constructors
        public Preprocessor(Microsoft.Office.Interop.Outlook.Application pApplication,
            IAddinSettings pAddinSettings,
            IServerPolicy pServerPolicy,
            IClientPolicy pClientPolicy,
            IAddinState pAddinState,
            IPackageViewer pPackageViewer,
            IHttpService pHttpService,
            IDisplayStatus pDisplayStatus,
            IPostprocessor pPostProcessor,
            ISendOptions pSendOptions,
            IEntityFactory pEntityFactory,
            IOutlookMessageBox pOutlookMessageBox,
            IPackageStore pPackageStore) : 
            base(pPackageStore, pEntityFactory, pApplication)
        {
            _addinState = pAddinState;
            _addinSettings = pAddinSettings;
            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _packageViewer = pPackageViewer;
            _httpService = pHttpService;
            _displayStatus = pDisplayStatus;
            _postProcessor = pPostProcessor;
            _sendOptions = pSendOptions;
            _outlookMessageBox = pOutlookMessageBox;

            // The resource message is a format string whose placeholder receives the add-in's
            // display name; the same literal is passed to several other resource messages below.
            string serverUnavailableMessage = String.Format(OutlookAddIn.Resources.Processors.Preprocessor.ServerUnavailableMessage, "EFT Outlook Add-in");
            _mbServerUnavailable = new MessageBoxYesNoCheck(pApplication, OutlookAddIn.Resources.Processors.Preprocessor.ServerUnavailableCaption, serverUnavailableMessage, true);
        }
        #endregion Constructors

        #region IPreprocessor Implementation

        /// <summary>
        /// Initiates the message processing.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        public void InitiateProcessing(Microsoft.Office.Interop.Outlook.MailItem pMailItem)
        {
            // Declared outside the try so the catch can pass whatever was created before the
            // failure, possibly still null, to HandleProcessingFailure.
            DirectoryInfo packageFolder = null;
            IPackage package = null;
            try
            {
                var email = _entityFactory.CreateEmail(pMailItem);
                // The process tag is removed before the save below, so the saved item no longer
                // carries it.
                email.Properties.RemoveProperty(Entity.Properties.ProcessEmailTag);

                // save here since the user can decide to end this process by modifying the file attachments
                // which will result in a save being triggered, make sure the user doesn't get asked a second time
                email.Save();

                // Settings the user chose for this email in the send options take priority; when
                // none are stored, defaults are built from the client policy.
                var packageSettings = _sendOptions.GetPackageSettingsForEmail(email) ?? new PackageSettings(_clientPolicy);
                // A disabled add-in, an unapplied client policy or a rich-text body skips
                // packaging. HandleEmailNotManaged gets a null package because none exists yet, so
                // it only restores attachments and sends the email.
                if (IgnoreEmail(email, packageSettings))
                {
                    HandleEmailNotManaged(email, null);
                    return; // no need to handle exceptions for this block of code, it doesn't connect to the server
                }

                // The folder must exist before CreateLocalPackage, which stores the folder's name
                // on the email as the package GUID.
                packageFolder = _packageStore.CreatePackageFolder();
                package = CreateLocalPackage(email, packageFolder, packageSettings);
                // Returns as soon as the worker is queued. The server calls then run on the worker
                // thread, so their exceptions are caught in PersistAttachmentsWorker_DoWork, not
                // in the catch below.
                PersistAttachmentsAsync(package, packageFolder, email.MailItem);
            }
            catch (Exception ex)
            {
                // Exceptions here can come from entity creation, the save or folder creation. The
                // package and folder passed on may be null depending on how far the try got.
                HandleProcessingFailure(pMailItem, packageFolder, package, ex);
            }
        }

        /// <summary>
        /// Persists the attachments to disk along with saving the email. Once complete it kicks off
        /// the message package uploading.
        /// This method was designed to work BackgroundWorker. This functionality copies email attachments to a 
        /// local store so that they can be uploaded to the server. 
        /// Since we are copying into the local store, no need to worry about BackgroundWorker thread affinity.
        /// In our particular case we don't need to worry about whether the BackgroundWorker is doing either.
        /// </summary>
        /// <param name="pPackage">The package.</param>
        /// <param name="pPackageFolder">The location to persist the attachments.</param>
        /// <param name="pMailItem">The mail item.</param>
        public void PersistAttachmentsAsync(IPackage pPackage, DirectoryInfo pPackageFolder, Microsoft.Office.Interop.Outlook.MailItem pMailItem)
        {
            var email = _entityFactory.CreateEmail(pMailItem);            
            // The session and parent folder are wrapped so their COM references are released when
            // the using blocks end. Only plain values read from them (the session MAPIOBJECT, the
            // entry ID and the store ID) are handed to the worker.
            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.NameSpace> session = _application.Session.WithComCleanup())
            using (var mapiFolder = ((Microsoft.Office.Interop.Outlook.MAPIFolder)email.MailItem.Parent).WithComCleanup())
            {
                // Everything the worker needs is bundled into one object, because RunWorkerAsync
                // accepts a single argument that DoWork reads back from DoWorkEventArgs.Argument.
                PersistAttachmentsParams persistParams = new PersistAttachmentsParams(
                    pPackageFolder,
                    session.Resource.MAPIOBJECT,
                    email.MailItem.EntryID,
                    mapiFolder.Resource.StoreID,
                    pPackage,
                    email);

                // No RunWorkerCompleted handler is attached and cancellation is off, so all
                // results and errors are handled inside the DoWork handler itself.
                var backgroundWorker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = false
                };

                backgroundWorker.DoWork += PersistAttachmentsWorker_DoWork;
                backgroundWorker.RunWorkerAsync(persistParams);
            }
        }

        /// <summary>
        /// Initiates the EFT workspace.
        /// </summary>
        /// <param name="pPackage">The package.</param>
        /// <param name="pEmail">The email.</param>
        public void InitiateWorkspace(IPackage pPackage, IEmail pEmail)
        {
            WorkspaceParticipant participant = null;
            WorkspaceExpiration expiration = null;

            // The state is recorded and the view shown before any network call, so the package
            // appears as pending while the policy fetch and the initiate request run.
            UpdatePackageState(pPackage, Entity.PACKAGE_STATE.PENDING_WORKSPACE_INITIATE);
            pPackage.View.DisplayView(true);

            // grab latest policy from server but if it fails then use cached policy if available
            _serverPolicy.GetPolicyFromServer();

            // Checked only after the policy refresh attempt. When not connected, the client
            // policy's server-unavailable behavior decides whether the email is sent without a
            // workspace, and the chain stops here either way.
            if (!_addinState.IsConnected())
            {
                HandleServerUnavailable(pEmail, pPackage);
                return;
            }

            // A disabled add-in abandons the workspace and sends the email through the unmanaged
            // path, which first restores the original attachments.
            if (_addinState.IsDisabled())
            {
                HandleEmailNotManaged(pEmail, pPackage);
                return;
            }

            // The server policy can only turn authentication on; a package already requiring it is
            // left as is, and a false server setting never clears it.
            if ((_serverPolicy.Settings.AuthenticationRequired))
            {
                pPackage.Settings.AuthenticationRequired = true;
            }

            // Both limits are converted to seconds so that different units can be compared, for
            // example a package choice in days against a server maximum in weeks.
            long maxAllowedSeconds = DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
            long selectedExpirationSeconds = DateUtils.ConvertExpirationToSeconds(pPackage.Settings.ExpirationUnit,
                                                                                  pPackage.Settings.Expiration);
            // MAX_ALLOWED always takes the server policy's unit and value. Any unit other than
            // MAX_ALLOWED and IMMEDIATELY keeps the user's choice only while it does not exceed
            // the server maximum.
            switch (pPackage.Settings.ExpirationUnit)
            {
                case EXPIRATION_UNIT.MAX_ALLOWED:
                    expiration = new WorkspaceExpiration(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
                    break;
                case EXPIRATION_UNIT.IMMEDIATELY:
                    expiration = selectedExpirationSeconds > maxAllowedSeconds
                                     ? new WorkspaceExpiration(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration)
                                     : new WorkspaceExpiration(EXPIRATION_UNIT.MONTH, 1);
                    break;
                default:
                    // For example, a choice of 3 days against a server maximum of 1 week keeps 3
                    // days, while a choice of 2 weeks falls back to the server's 1 week.
                    expiration = selectedExpirationSeconds <= maxAllowedSeconds
                                     ? new WorkspaceExpiration(pPackage.Settings.ExpirationUnit, pPackage.Settings.Expiration)
                                     : new WorkspaceExpiration(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
                    break;
            }

            var notifications = new WorkspaceNotifications();
            notifications.SetNotifyPeriod(pPackage.Settings.NotificationFrequency);

            // A blank or whitespace-only subject is replaced with the resource placeholder text,
            // so the request always carries a subject.
            string subject = (!String.IsNullOrWhiteSpace(pPackage.Subject))
                                 ? pPackage.Subject
                                 : OutlookAddIn.Resources.Processors.Preprocessor.NoSubject;

            // SingleUse is true only for an IMMEDIATELY expiration. Anonymous is the inverse of
            // AuthenticationRequired, after the server override applied above.
            var initiateRequest = new WorkspaceInitiateRequest
                                      {
                                          Type = WorkspaceInitiateRequest.WorkspaceTypeTransactional,
                                          From = pPackage.Sender.EmailAddress,
                                          Subject = subject,
                                          Expiration = expiration,
                                          SingleUse = pPackage.Settings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY,
                                          Anonymous = !(pPackage.Settings.AuthenticationRequired),
                                          Notifications = notifications   
                                      };

            // The sender is dropped from the participants by a case-insensitive address
            // comparison, so a sender who also appears among the recipients is not added. Each
            // remaining expanded recipient keeps its recipient type.
            pPackage.ExpandedRecipients.Where(
                          r => string.Compare(r.EmailAddress, pPackage.Sender.EmailAddress, true) != 0).
                          ToList().
                          ForEach(r =>
                                      {
                                          participant = new WorkspaceParticipant(r.EmailAddress, r.Type);
                                          initiateRequest.Participants.Add(participant);
                                      });

            // If files with the same name lie within the package, rename one of them. If this is
            // not performed, the server API will give an error prompting the add-in to rename one
            // of the files anyway.
            pPackage.RenamePackageFilesWithSameName();

            // Only the file names go into the initiate request; the file contents are sent later
            // by UploadPackage.
            foreach(var f in pPackage.Files)
            {
                var file = new WorkspaceFile
                               {
                                   //intentionally passing complete path since we can't send the relative folder to the server
                                   Name = f.Name
                               };
                initiateRequest.Files.Add(file);
            }

            // Conflict and Forbidden get their own messages before the generic handler. Both reset
            // the email and end the chain without uploading.
            HttpServiceResult<Service.DTO.Workspace.Workspace> result = _httpService.TwsInitiate(initiateRequest);

            if (result.StatusCode == HttpStatusCode.Conflict)
            {
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);

                string msg = String.Format(OutlookAddIn.Resources.Processors.Preprocessor.TwsInitiateConflictMessage, "EFT Outlook Add-in");
                msg = AppendEftError(msg, result);
                _outlookMessageBox.ShowModal(msg, OutlookAddIn.Resources.Processors.Preprocessor.TwsInitiateCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (result.StatusCode == HttpStatusCode.Forbidden)
            {
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);
                string msg = AppendEftError(OutlookAddIn.Resources.Processors.Preprocessor.TwsInitiateForbiddenMessage, result);
                _outlookMessageBox.ShowModal(msg, OutlookAddIn.Resources.Processors.Preprocessor.TwsInitiateCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (HandleWebRequestResult(result, pEmail, pPackage))
            {
                // The returned workspace is stored and serialized before the upload, so the saved
                // package keeps it even if a later step fails. CommitWorkspace reads the workspace
                // GUID from it.
                pPackage.Workspace = result.Response;
                pPackage.Serialize();

                // Each step calls the next one directly, so initiate, upload and commit all run
                // synchronously on the worker thread, inside the folder lock held by
                // PersistAttachmentsWorker_DoWork.
                UploadPackage(pPackage, pEmail);
            }
        }

        /// <summary>
        /// Uploads the package files to the EFT workspace.
        /// </summary>
        /// <param name="pPackage">The package.</param>
        /// <param name="pEmail">The email.</param>
        public void UploadPackage(IPackage pPackage, IEmail pEmail)
        {
            // The attempt count is incremented before the request and is persisted by the
            // serialization inside UpdatePackageState on the next line.
            pPackage.UploadAttempts++;
            UpdatePackageState(pPackage, Entity.PACKAGE_STATE.PENDING_PACKAGE_UPLOAD);

            // A too-large upload is checked before the generic handler. It resets the email and
            // shows a size warning instead of the generic web error.
            HttpServiceResult<String> result = _httpService.UploadPackage(pPackage);

            // File upload is to big.  
            if (result.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);

                _outlookMessageBox.ShowModal(
                    OutlookAddIn.Resources.Processors.Preprocessor.RequestEntityTooLargeMessage,
                    OutlookAddIn.Resources.Processors.Preprocessor.FileUploadCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            else if (HandleWebRequestResult(result, pEmail, pPackage))
            {
                CommitWorkspace(pPackage, pEmail);
            }
        }

        /// <summary>
        /// Commits the EFT workspace.
        /// </summary>
        /// <param name="pPackage">The package.</param>
        /// <param name="pEmail">The email.</param>
        public void CommitWorkspace(IPackage pPackage, IEmail pEmail)
        {
            // Depends on InitiateWorkspace having stored pPackage.Workspace, since the GUID used
            // below is read from it.
            UpdatePackageState(pPackage, Entity.PACKAGE_STATE.PENDING_WORKSPACE_COMMIT);

            // The workspace GUID becomes the package ID and is the only value sent in the commit
            // request.
            string packageGuid = pPackage.Workspace.GetWorkspaceGuid();
            pPackage.ID = packageGuid;

            // The email templates are copied from the current server policy onto the package
            // before the commit request.
            pPackage.TemplateText = _serverPolicy.Settings.EmailTemplateText;
            pPackage.TemplateHtml = _serverPolicy.Settings.EmailTemplateHtml;

            var result = _httpService.TwsCommit(packageGuid);

            if (!HandleWebRequestResult(result, pEmail, pPackage))
                return;

            // After a successful commit, the state becomes PENDING_EMAIL_DELIVERY. The
            // post-processor then runs through the add-in's synchronization context with Send,
            // which blocks this worker until the callback returns.
            SendOrPostCallback transferCompleteCallback = _ => _postProcessor.PackageTransferComplete(pPackage);
            UpdatePackageState(pPackage, Entity.PACKAGE_STATE.PENDING_EMAIL_DELIVERY);
            ThisAddIn.SyncContext.Send(transferCompleteCallback, null);
        }

        /// <summary>Restores the attachments to the pre-upload modified state.</summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <param name="pEmail">The email.</param>
        /// <param name="pPackage">The package.</param>
        /// <returns><c>true</c> if successful; <c>false</c> otherwise</returns>
        public bool RestoreAttachments(Microsoft.Office.Interop.Outlook.MailItem pMailItem, IEmail pEmail, IPackage pPackage)
        {
            // Returns true when Restore completes. Any exception resets the email, shows exactly
            // one warning and returns false, so HandleEmailNotManaged does not go on to send.
            bool success = true;
            try
            {
                pEmail.Attachments.Restore();
            }
            catch (Exception ex)
            {
                success = false;
                ResetEmail(ref pMailItem, pPackage, _application);

                // When web services are reported unavailable, a fixed message is shown; otherwise
                // the exception text is included in the restore-failure message.
                if (_addinState.WebServicesUnavailable())
                {
                    _outlookMessageBox.ShowModal(OutlookAddIn.Resources.Processors.Preprocessor.WebServicesDisabledMessage, OutlookAddIn.Resources.Processors.Preprocessor.WebServicesDisabledCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    _outlookMessageBox.ShowModal(String.Format(OutlookAddIn.Resources.Processors.Preprocessor.AttachmentRestoreFailedMessage, ex.Message), OutlookAddIn.Resources.Processors.Preprocessor.AttachmentRestoreFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return success;
        }        

        #endregion IPreprocessor Implementation

        #region SupportingMethods

        private IPackage CreateLocalPackage(IEmail pEmail, DirectoryInfo pPackageFolder, IPackageSettings pPackageSettings)
        {
            // The folder name is stored on the email as the package GUID and saved at once, so the
            // mail item carries the link to its folder.
            pEmail.Properties.CreateProperty(Entity.Properties.PackageGuidTag, pPackageFolder.Name);
            pEmail.Save();

            IPackage package = _entityFactory.CreatePackage(pEmail, pPackageFolder, pPackageSettings, _packageViewer);
            package.InUse = true;
            // The package starts in PENDING_FILE_PERSISTENCE with InUse set; the worker clears
            // InUse once it takes over.
            UpdatePackageState(package, Entity.PACKAGE_STATE.PENDING_FILE_PERSISTENCE);

            // The folder is registered with the store together with its package before the worker
            // starts.
            _packageStore.AddPackageFolder(pPackageFolder, package);

            return package;
        }

        private void PersistAttachmentsWorker_DoWork(object pSender, DoWorkEventArgs pEventArgs)
        {
            // The argument is always the PersistAttachmentsParams built in
            // PersistAttachmentsAsync.
            var persistParams = pEventArgs.Argument as PersistAttachmentsParams;
            DirectoryInfo packageFolder = persistParams.PackageFolder;
            IPackage package = persistParams.Package;
            IEmail email = persistParams.Email;

            // Locking the DirectoryInfo instance only excludes other code that locks the same
            // object. The whole chain, including all server calls, runs while this lock is held.
            lock (packageFolder)
            {
                try
                {
                    // package isn't really ready for editing until this point, the user can cause the model to
                    // be dirtied by updating things for section above via the view (see email save above)
                    package.InUse = false;
                    package.Serialize();

                    PersistAttachments(persistParams);
                    if (CriteriaMet(email, package))
                    {
                        InitiateWorkspace(package, email);
                    }
                }
                catch (Exception ex)
                {
                    // An E_UNEXPECTED COM error is only logged, leaving the email and package as
                    // they are so the recovery thread can retry. Any other exception goes through
                    // HandleProcessingFailure.
                    var comEx = ex as COMException;
                    //if E_UNEXPECTED occurs, recovery should retry (i.e. this is unsupported)
                    if (comEx != null && comEx.ErrorCode == ERRORCODE_E_UNEXPECTED)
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
                    // The mail item's COM reference is released on every outcome, including after
                    // the failure handler has run.
                    Marshal.ReleaseComObject(email.MailItem);
                }
            }
        }

        private void PersistAttachments(PersistAttachmentsParams persistParams)
        {
            IEmail email = persistParams.Email;
            IPackage package = persistParams.Package;
            DirectoryInfo packageFolder = persistParams.PackageFolder;
            string mailItemEntryId = persistParams.MailItemEntryId;
            string mailItemStoreId = persistParams.MailItemStoreId;
            object sessionMapiObject = persistParams.SessionMapiObject;
            // Persist fills both lists as outputs: packageFiles with the files written to the
            // folder, and embeddedAttachmentIndexes with the positions of embedded attachments.
            var packageFiles = new System.Collections.Generic.List<PackageFile>();

            var embeddedAttachmentIndexes = new System.Collections.Generic.List<int>();
            email.Attachments.Persist(package, packageFolder, mailItemEntryId, mailItemStoreId, sessionMapiObject, packageFiles, embeddedAttachmentIndexes);

            // The sizes of the persisted files are added onto package.Size; for example, files of
            // 2 MB and 3 MB add 5 MB. With no files, Files and Size stay unchanged.
            if (packageFiles.Count > 0)
            {
                package.Files = new PackageFile[packageFiles.Count];

                for (int j = 0; j < packageFiles.Count; ++j)
                {
                    package.Files[j] = packageFiles[j];
                    package.Size += package.Files[j].Size;
                }

                // Any embedded attachments must be copied into the message package too
                email.Attachments.CopyFilesBelowSurrogateThreshold(packageFiles, packageFolder);
            }
            // Files are locked through the package store whether or not any files were persisted.
            _packageStore.LockPackageFiles(package);

            // The indexes are assigned only when there is at least one, so the property keeps its
            // previous value otherwise.
            if (embeddedAttachmentIndexes.Count > 0)
            {
                package.EmbeddedAttachmentIndexes = embeddedAttachmentIndexes.ToArray();
            }
        }

        /// <summary>Determines if the criteria for utilizing the workspace are met. Typically this means there is at
        /// least one surrogate attachment OR the message meets the size limitation.</summary>
        /// <param name="pEmail">The email.</param>
        /// <param name="pPackage"></param>
        /// <returns><c>true</c> if meets criteria; <c>false</c> otherwise</returns>
        private bool CriteriaMet(IEmail pEmail, IPackage pPackage)
        {
            // Both flags are captured by the delegate and written on the synchronization context.
            // Because Send blocks until the delegate finishes, the return statement sees their
            // final values.
            bool validPackage = false;
            bool metCriteria = false;

            // even though this call isn't asynchronous, we don't need to ensure that the sufficiency calculation is atomic 
            // with the return from the send since the attachments are not lazy loaded 
            SendOrPostCallback criteriaMetCallback = delegate(object pUnused)
            {
                // this has to happen in the main thread since the Outlook object lookups are not thread-safe
                int attachmentsSizeLimit = (_serverPolicy.Settings.MessageSizeLimitInMegabytes > 0) ?
                    _serverPolicy.Settings.MessageSizeLimitInMegabytes * 1024 * 1024 : 0;

                // A surrogate attachment alone meets the criteria. Otherwise the package must be
                // larger than the server limit in bytes: a 10 MB limit is 10485760 bytes, so a 12
                // MB package meets it. A limit of 0 turns the size test off.
                metCriteria = pEmail.Attachments.HasSurrogate(); // let the user do what they want, even if it can't happen
                metCriteria = metCriteria || (attachmentsSizeLimit > 0 && pPackage.Size > attachmentsSizeLimit);

                // Recipients and sender are set before validation, because ValidPackage compares
                // them and InitiateWorkspace later builds the participants from them.
                pPackage.SetExpandedRecipients(pEmail);
                pPackage.SetSender(pEmail);

                // A valid package that does not meet the criteria is sent unmanaged; an invalid
                // one has already been reset by ValidPackage. The method returns false in both
                // cases.
                validPackage = ValidPackage(pEmail, pPackage, metCriteria);
                if (validPackage)
                {
                    if (!metCriteria)
                    {
                        HandleEmailNotManaged(pEmail, pPackage);
                    }
                }
            };
            ThisAddIn.SyncContext.Send(criteriaMetCallback, null);

            return metCriteria && validPackage;
        }

        /// <summary>
        /// Every state change is shown in the view and serialized immediately, so the stored
        /// package always records the last step it reached.
        /// </summary>
        private void UpdatePackageState(IPackage pPackage, Entity.PACKAGE_STATE pPackageStatus)
        {
            pPackage.State = pPackageStatus;
            pPackage.View.UpdateView();
            pPackage.Serialize();
        }

        /// <summary>
        /// There are three outcomes. A recoverable result returns false with no reset or message,
        /// leaving the package in its pending state. Any other failure logs, resets the email,
        /// shows the error and returns false. Success returns true.
        /// </summary>
        private bool HandleWebRequestResult<T>(HttpServiceResult<T> pResult, IEmail pEmail, IPackage pPackage)
        {
            if (pResult.IsRecoverable()) return false;

            if (!pResult.Success)
            {
                Logger.Log.Error("Could not complete web request");
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);
                string msg = AppendEftError(OutlookAddIn.Resources.Processors.Preprocessor.WebRequestErrorMessage, pResult);
                _outlookMessageBox.ShowModal(msg, OutlookAddIn.Resources.Processors.Preprocessor.WebRequestErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            } 
            return true;
        }

        /// <summary>
        /// The null-conditional reads allow a result with no error info, in which case the message
        /// is returned unchanged. The server's result message and a comma-separated list of
        /// disallowed recipients are each appended after a blank line.
        /// </summary>
        private string AppendEftError<T>(string pMessage, HttpServiceResult<T> pServiceResult)
        {
            var resultMessage = pServiceResult?.EftErrorInfo?.ResultMessage;
            var errorItems = pServiceResult?.EftErrorInfo?.ErrorItems;
            var containsEmails = pServiceResult?.EftErrorInfo?.ErrorItemsContainEmails();

            if (!string.IsNullOrWhiteSpace(resultMessage))
            {
                pMessage += Environment.NewLine + Environment.NewLine;
                pMessage += string.Format(OutlookAddIn.Resources.Processors.Preprocessor.EftErrorMessage, resultMessage);
            }
            // containsEmails is a nullable bool that is null when the error info is missing, so
            // both HasValue and Value are checked.
            if (containsEmails.HasValue && containsEmails.Value)
            {
                pMessage += Environment.NewLine + Environment.NewLine;
                pMessage += $"{OutlookAddIn.Resources.Processors.Preprocessor.RecipientsDisallowed} {string.Join(", ", errorItems)}";
            }

            return pMessage;
        }

        /// <summary>
        /// The handling runs on the add-in's synchronization context and blocks the caller until it
        /// is done. This lets the method be called both from InitiateProcessing and from the worker
        /// thread.
        /// </summary>
        private void HandleProcessingFailure(Microsoft.Office.Interop.Outlook.MailItem pMailItem, DirectoryInfo pPackageFolder, IPackage pPackage, Exception pException)
        {
            Logger.Log.Error("A processing exception has occurred; attempting to handle it", pException);

            SendOrPostCallback processingFailureCallback = delegate
             {
                 try
                 {
                     // When the server object count was exceeded, that handler shows its own
                     // message and the general failure dialog is skipped; the email is reset in
                     // either case.
                     bool serverObjectsExceeded = SpecializedExceptionHandler.ServerObjectCountExceeded(pException, _outlookMessageBox);

                     // this failure might have changed the policy (user option), so only assume no send
                     // permission in the case of an abnormal shutdown of the plug-in
                     ResetEmail(ref pMailItem, pPackage, _application);

                     if (!serverObjectsExceeded)
                     {
                         HandleGeneralPreprocessingFailure(pMailItem, pPackageFolder, pPackage, pException);
                     }
                 }
                 catch (Exception e)
                 {
                     // Any error while handling the failure falls back to the last-resort handler,
                     // so no exception leaves the callback.
                     Logger.Log.Error("Handling preprocessing failure", e);
                     SpecializedExceptionHandler.LastResortExceptionHandler(pPackage, _outlookMessageBox);
                 }
             };
            ThisAddIn.SyncContext.Send(processingFailureCallback, null);
        }

        private void HandleGeneralPreprocessingFailure(Microsoft.Office.Interop.Outlook.MailItem pMailItem, DirectoryInfo pPackageFolder, IPackage pPackage, Exception pException)
        {
            string exceptionMessage = OutlookAddIn.Resources.Processors.Preprocessor.PreprocessingFailureMessage;
            MessageBoxButtons msgButtons = MessageBoxButtons.OK;
                            
            string memberAccessMessage = String.Empty;

            Logger.Log.Error(String.Format("Preprocessing email with subject \"{0}\"", pMailItem.Subject), pException);

            // Only a MemberAccessException adds its text, as the second format argument; for any
            // other exception that argument stays empty.
            if (pException is MemberAccessException)
            {
                memberAccessMessage = String.Format("({0}) ", pException.Message);
            }

            // Unless the server policy says THROW, the message gains a question and Yes/No
            // buttons. Answering Yes sends the email without a workspace through
            // HandleEmailNotManaged, with a null package.
            if ((_serverPolicy.Settings.ServerUnavailableBehavior != SERVER_UNAVAILABLE.THROW))
            {
                exceptionMessage = String.Format("{0}  {1}", exceptionMessage, OutlookAddIn.Resources.Processors.Preprocessor.PreprocessingFailureMessageBoxMessage);
                msgButtons = MessageBoxButtons.YesNo;
            }

            DialogResult dr = _outlookMessageBox.ShowModal(String.Format(exceptionMessage, "EFT Outlook Add-in", memberAccessMessage), OutlookAddIn.Resources.Processors.Preprocessor.PreprocessingFailureCaption, msgButtons, MessageBoxIcon.Error);
            if (dr == DialogResult.Yes)
            {
                IEmail email = _entityFactory.CreateEmail(pMailItem);
                HandleEmailNotManaged(email, null);
            }
        }
       
        /// <summary>
        /// Returns true for a disabled add-in, an unapplied client policy or a rich-text body, and
        /// logs each case at info level.
        /// </summary>
        private bool IgnoreEmail(IEmail pEmail, IPackageSettings pPackageSettings)
        {
            if (_addinState.IsDisabled() || (!_clientPolicy.PolicyApplied))
            {
                Logger.Log.Info("Not processing email since the addin is disabled");
                return true;
            }

            if (pEmail.Body.GetFormat() == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText)
            {
                Logger.Log.Info("Not processing rich-text message");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The checks run in order and the first failing one decides: missing files, modified
        /// files, email format, then sending only to oneself. Every rejection resets the email and
        /// returns false; modified files answered with Yes count as valid.
        /// </summary>
        private bool ValidPackage(IEmail pEmail, IPackage pPackage, bool pMetCriteria)
        {
            var mailItem = pEmail.MailItem;
            string[] attachmentsNotFound = null;
            bool validPackage = true;

            if (!pPackage.VerifyFilesExist(out attachmentsNotFound))
            {
                var attachmentsList = string.Join(", ", attachmentsNotFound);

                _outlookMessageBox.ShowModal(
                    String.Format(OutlookAddIn.Resources.Processors.Preprocessor.AttachmentsMissingMessage, attachmentsList),
                    OutlookAddIn.Resources.Processors.Preprocessor.AttachmentsMissingCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                ResetEmail(ref mailItem, pPackage, _application);
                validPackage = false;
            }
            else if (!pPackage.VerifyFilesUnmodified(pEmail, out attachmentsNotFound))
            {
                string msg = string.Join(", ", attachmentsNotFound);
                DialogResult modifyResult = _outlookMessageBox.ShowModal(
                    String.Format(OutlookAddIn.Resources.Processors.Preprocessor.AttachmentsModifiedMessage, msg),
                    OutlookAddIn.Resources.Processors.Preprocessor.AttachmentsModifiedCaption,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);

                if (modifyResult == DialogResult.No)
                {
                    // remove the modified marker so that the user will not be asked again during save processing
                    pEmail.Attachments.RemoveProperty("http://schemas.microsoft.com/mapi/string/{09219511-764E-408c-8144-DD7293B9DA13}/CaldavelLastModified");
                }

                // Only an explicit Yes accepts the modified attachments; No, or any other dialog
                // result, resets the email.
                validPackage = modifyResult == DialogResult.Yes;
                if (!validPackage)
                {
                    ResetEmail(ref mailItem, pPackage, _application);
                }
            }
            else if (!pPackage.AcceptableEmailFormat(pMetCriteria))
            {
                var exceptionMessage = string.Format(OutlookAddIn.Resources.Processors.Preprocessor.MessageInRichText, "EFT Outlook Add-in");
                _outlookMessageBox.ShowModal(exceptionMessage, OutlookAddIn.Resources.Processors.Preprocessor.MessageInRichTextCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                ResetEmail(ref mailItem, pPackage, _application);
                validPackage = false;
            }
            else if (pMetCriteria && (pPackage.ExpandedRecipients.Count() == 1) && 
                (string.Compare(pPackage.ExpandedRecipients.First().EmailAddress, pPackage.Sender.EmailAddress, true) == 0))
            {
                // This applies only when the criteria are met and the single expanded recipient is
                // the sender, compared case-insensitively. In that case the participant filter in
                // InitiateWorkspace would leave no participants.
                _outlookMessageBox.ShowModal(OutlookAddIn.Resources.Processors.Preprocessor.SendingJustToSenderMessage, OutlookAddIn.Resources.Processors.Preprocessor.UnsupportedActionCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                ResetEmail(ref mailItem, pPackage, _application);
                validPackage = false;
            }

            return validPackage;
        }

        /// <summary>
        /// SEND sends without a workspace and PROMPT asks the user. Any other behavior does nothing
        /// further here, so the package stays in PENDING_WORKSPACE_INITIATE.
        /// </summary>
        private void HandleServerUnavailable(IEmail pEmail, IPackage pPackage)
        {
            var ignoreEmail = _clientPolicy.Settings.ServerUnavailableBehavior == SERVER_UNAVAILABLE.SEND;
            bool promptUser = (_clientPolicy.Settings.ServerUnavailableBehavior == SERVER_UNAVAILABLE.PROMPT);

            if (promptUser)
            {
                DisplayServerUnavailableDialog(ref ignoreEmail);
            }

            if (ignoreEmail)
            {
                HandleIgnoredEmail(pEmail, pPackage, promptUser);
            }
        }

        /// <summary>
        /// Even when sending without a workspace is allowed, an email whose size exceeds the limit
        /// is not sent. The size message appears only if the user was prompted; otherwise the
        /// refusal is only logged.
        /// </summary>
        private void HandleIgnoredEmail(IEmail pEmail, IPackage pPackage, bool pPromptUser)
        {
            if (MessageSizeExceedsLimit(pEmail, pPackage))
            {
                Logger.Log.Info("Message size too large to send without EFT");

                if (pPromptUser)
                {
                    var exceptionMessage = string.Format(OutlookAddIn.Resources.Processors.Preprocessor.AttachmentSizeExceededMessage, "EFT Outlook Add-in");
                    _outlookMessageBox.ShowModal(exceptionMessage, OutlookAddIn.Resources.Processors.Preprocessor.AttachmentSizeExceededCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                HandleEmailNotManaged(pEmail, pPackage);
            }
        }

        /// <summary>
        /// Stored send options are removed first. A rich-text email that still has surrogate
        /// attachments is reset with a warning instead of being sent. Otherwise the attachments are
        /// restored and, only if that succeeds, the email is sent.
        /// </summary>
        private void HandleEmailNotManaged(IEmail pEmail, IPackage pPackage)
        {
            _sendOptions.RemovePackageSettingsForEmail(pEmail);
            if (pEmail.Body.GetFormat() == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText && pEmail.Attachments.HasSurrogate())
            {
                HandleDisallowedRichTextMessage(pEmail.MailItem, pPackage);
                return;
            }

            if (RestoreAttachments(pEmail.MailItem, pEmail, pPackage))
            {
                HandleRestoredEmail(pEmail, pPackage);
            }
        }

        private void HandleDisallowedRichTextMessage(Microsoft.Office.Interop.Outlook.MailItem pMailItem, IPackage pPackage)
        {
            ResetEmail(ref pMailItem, pPackage, _application);

            var exceptionMessage = string.Format(OutlookAddIn.Resources.Processors.Preprocessor.RtfEmailWithSurrogateAttachmentMessage, "EFT Outlook Add-in");
            _outlookMessageBox.ShowModal(exceptionMessage, OutlookAddIn.Resources.Processors.Preprocessor.RtfEmailWithSurrogateAttachmentCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void HandleRestoredEmail(IEmail pEmail, IPackage pPackage)
        {
            // The email is marked as ignored, its process and package GUID tags are removed, and
            // it is saved before sending so the stored item no longer points to a package.
            pEmail.Properties.CreateProperty(Entity.Properties.IgnoreEmailTag, "true");
            pEmail.Properties.RemoveProperty(Entity.Properties.ProcessEmailTag);
            pEmail.Properties.RemoveProperty(Entity.Properties.PackageGuidTag);

            pEmail.Save();
            // pPackage is null when this is reached from InitiateProcessing or from
            // HandleGeneralPreprocessingFailure.
            RemovePackage(pPackage);
            SendEmail(pEmail, pPackage);
        }

        /// <summary>
        /// A limit of 0 disables the check. Otherwise the mail item size plus every file that is or
        /// was a surrogate is compared with the limit: a 1 MB message with 9 MB of surrogate files
        /// exceeds a 5 MB limit of 5242880 bytes.
        /// </summary>
        private bool MessageSizeExceedsLimit(IEmail pEmail, IPackage pPackage)
        {
            if (_serverPolicy.Settings.MessageSizeLimitInMegabytes == 0)
            {
                return false;
            }

            var surrogateTotalSize = GetAggregateSurrogateSize(pPackage);
            var maxEmailSize = GetMaxMessageSize();

            bool exceeded = ((pEmail.MailItem.Size + surrogateTotalSize) > maxEmailSize);
            return exceeded;
        }

        private long GetMaxMessageSize()
        {
            return _serverPolicy.Settings.MessageSizeLimitInMegabytes * 1024 * 1024;
        }

        private long GetAggregateSurrogateSize(IPackage pPackage)
        {
            return pPackage.Files.Where(f => (f.IsSurrogate) || (f.WasSurrogate)).Select(f => f.Size).Sum();
        }

        /// <summary>
        /// No means send without a workspace. If the user did not cancel and cleared "ask again",
        /// Yes is saved as THROW and No as SEND in the client policy, so later outages follow that
        /// choice without prompting.
        /// </summary>
        private void DisplayServerUnavailableDialog(ref bool pIgnoreEmail)
        {
            DialogResult dr = _mbServerUnavailable.Show();
            bool askAgain = _mbServerUnavailable.AskAgain();

            pIgnoreEmail = (dr == DialogResult.No);

            if ((dr != DialogResult.Cancel) && !askAgain)
            {
                var serverUnavailableBehavior = ((dr == DialogResult.Yes) ? SERVER_UNAVAILABLE.THROW : SERVER_UNAVAILABLE.SEND);
                _clientPolicy.Settings.ServerUnavailableBehavior = serverUnavailableBehavior;
                _clientPolicy.Serialize();
            }
        }

        /// <summary>
        /// Only a COM error with the abort code resets the email; any other COM error ends the
        /// method with no further action, and other exception types propagate to the caller.
        /// </summary>
        private void SendEmail(IEmail pEmail, IPackage pPackage)
        {
            var mailItem = pEmail.MailItem;
            try
            {
                pEmail.Send();
            }
            catch (COMException comEx)
            {
                // E_ABORT: the send was aborted
                if (comEx.ErrorCode == -2147467260)
                {
                    ResetEmail(ref mailItem, pPackage, _application);
                }
            }
        }

        #endregion SupportingMethods
    }
}
