using System;
using System.Collections;
using System.IO;
using System.Threading;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Upload;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Processors
{
    /// <summary>
    /// Recoveres the system from a crash
    /// </summary>
    internal sealed class Recovery:IDisposable
    {
        /// <summary>
        /// Interval in milliseconds; 15000 ms means a rescan starts 15 seconds after the previous
        /// scan finished, not on a fixed clock.
        /// </summary>
        private const int RECOVERY_TIMER_INTERVAL=15000;
        //The recovery timer will start a scan of the package folders every X ms (15 seconds currently)
        private readonly WaitableTimer _recoveryTimer;
        //The pre-processor instance used to pre-process an email when no delivery server connection is 
        //available
        private readonly Preprocessor _preprocessor;
        //Singleton instance of the client policy.  This instance contains a copy of the current
        //client policy.
        private readonly ClientPolicy _clientPolicy;
        //Singleton instance of the server policy.  This instance contains attributes relating
        //to the enterprise server such as length of recovery period (number of days to hang on to the package).
        private readonly ServerPolicy _serverPolicy;
        //Singleton instance of the addin state.  This instance tracks the current connection,
        //disabled state, etc.
        private readonly AddinState _addinState;
        //Singleton instance of the workspace.  This instance controls access to the workspace folder
        //located in the users profile.
        private readonly Workspace _workspace;
        //Exchange state instance holds the current exchange state
        private readonly AbstractExchangeState _exchangeState;
        //Manages calls to the upload service
        private readonly PackageTransferManager _packageTransferManager;

        /// <summary>
        /// Create an instance of the recovery class
        /// </summary>
        /// <param name="pExchangeState">State of Exchange</param>
        /// <param name="pPreprocessor">Preprocessor instance</param>
        /// <param name="pPackageTransferManager">The manager used to controll transfer service calls</param>
        public Recovery(AbstractExchangeState pExchangeState,Preprocessor pPreprocessor, PackageTransferManager pPackageTransferManager)
        {
            _packageTransferManager = pPackageTransferManager;
            _exchangeState = pExchangeState;
            _preprocessor = pPreprocessor;
            _clientPolicy=ClientPolicy.Instance;
            _serverPolicy=ServerPolicy.Instance;
            _addinState=AddinState.Instance;
            _workspace=Workspace.Instance;

            // Runs before the timer exists, so stale Queued and TransmissionError flags from
            // before a restart are cleared before any scan can see them.
            ResetPackagesState();

            // AutoReset is false, so the timer fires once; the elapsed handler restarts it only
            // after a full pass, which keeps two scans from overlapping.
            _recoveryTimer=new WaitableTimer
                               {
                                   Interval = RECOVERY_TIMER_INTERVAL,
                                   AutoReset = false,
                                   Enabled = true
                               };
            // The handler is attached after Enabled is set; this relies on the first tick being 15
            // seconds away.
            _recoveryTimer.Elapsed+=RecoveryTimer_Elapsed;
        }
        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            // Only the timer is released here; the shared singletons and the injected managers are
            // not owned by this class.
            _recoveryTimer.Dispose();
        }

        /// <summary>
        /// Recover in flight packages
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void RecoveryTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Works on a copy of the folder list so folders added or removed during the scan do
            // not disturb this enumeration.
            ArrayList packageFolders = _workspace.GetPackageFolderListCopy();
            foreach (DirectoryInfo packageFolder in packageFolders)
            {   //Skip the package if the application is in the process of exiting
                // Once the exit event is signalled, every remaining folder is skipped, but the
                // loop still runs to the end and the timer is still restarted.
                if (Addin.ApplicationExiting.WaitOne(0, false))
                    continue;
                //Continue with recovery
                if (Monitor.TryEnter(packageFolder))
                {
                    // TryEnter rather than lock: a folder already held by another thread is
                    // skipped for this pass and picked up on a later tick instead of blocking the
                    // scan.
                    try
                    {
                        // Any exception is caught per folder so one broken package cannot stop the
                        // rest of the scan or keep the timer from being restarted.
                        RecoveryTimer_ElapsedHelper(packageFolder);
                    }
                    catch (Exception processException)
                    {   //Log unhandled processor exceptions
                        Logger.Log.Error(String.Format("Package recovery failed, package GUID {0}", packageFolder.Name),
                                         processException);
                    }
                    finally
                    {
                        // The lock is released in finally, so a failed recovery never leaves the
                        // folder locked for later scans.
                        Monitor.Exit(packageFolder);
                    }
                }
            }
            // Restarted only after all folders are processed, so the next scan begins a full
            // interval after this one ends.
            _recoveryTimer.Start();
        }

        /// <summary>
        /// Helper method for recovery, performs the minimum package recovery steps required
        /// </summary>
        /// <param name="pPackageFolder">Folder to recover</param>
        private void RecoveryTimer_ElapsedHelper(DirectoryInfo pPackageFolder)
        {
            Logger.Log.Debug(String.Format("Recovery thread claimed lock on package folder {0}",
                                           pPackageFolder.Name));
            // A folder that is gone or has no files holds nothing to recover and is dropped from
            // the workspace.
            if (Directory.Exists(pPackageFolder.FullName) && Directory.GetFiles(pPackageFolder.FullName).Length > 0)
            {    //Recover the package
                RecoverPackage(pPackageFolder);
                return;
            }
            //Else the package folder is already empty, just get rid of it
            _workspace.RemovePackageFolder(pPackageFolder.Name);
        }
        /// <summary>
        /// Recover a partial or complete package transfer
        /// </summary>
        /// <param name="pPackageFolder">Workspace folder containing the package files</param>
        private void RecoverPackage(DirectoryInfo pPackageFolder)
        {
            // Stays null unless the cancel check finds the matching mail item.
            Outlook.MailItem correspondingMail = null;
            Package package;
            //if we can not deserialize the package, just remove it og the system, if the
            //package has been cleaned, there is nothing to recover
            if (Package.Deserialize(pPackageFolder, out package))
            {
                //else we have a valid package object
                if (package!=null)
                {
                    //If the package is already queued, move onto the next,
                    //we don't want to add the same package back to the queue
                    if (package.Queued)
                        return;
                    //Check to see if the package has been cancelled, in which case, we want to exit and 
                    //let the package get cleaned
                    if (CancelledPackage(package, ref correspondingMail))
                        return;
                    //Else we have a package with a corresponding email
                    RecoverPackageHelper(package, pPackageFolder, correspondingMail);
                }
            }
            else
            {
                // A package that cannot be read back can never be resumed, so its folder is
                // removed rather than retried on every tick.
                Logger.Log.Warn(
                    String.Format("Recovery thread removing package folder since the package with GUID {0} could not be deserialized", pPackageFolder.Name));
                _workspace.RemovePackageFolder(pPackageFolder.Name);
            }
        }

        /// <summary>
        /// Runs each stage in turn for one package; each stage may move State on, so later checks
        /// can run in the same pass.
        /// </summary>
        private void RecoverPackageHelper(Package pPackage, DirectoryInfo pPackageFolder, Outlook.MailItem pMailItem)
        {
            // The stored result is kept before being cleared so the upload stage can still decide
            // on it.
            ServiceResult result = pPackage.Result;
            //reset the result so the view does not update
            pPackage.Result = null;
            //Reset the view
            pPackage.View.Package = pPackage;
            // The view is attached to the package and shown before any stage runs.
            pPackage.View.DisplayView(true);
            //Check if we are currently connected to exchange
            bool exchangeConnectionExists = _exchangeState.IsConnectedToExchange(pPackage.StoredID);
            //Ensure we have a connection to the control server
            if (_addinState.IsConnected())
                //Ensure we have not been disabled
                if (exchangeConnectionExists)
                    if (!_addinState.IsDisabled())
                        if (_clientPolicy.PolicyApplied)
                        {   //The package has not been fully created
                            // These are separate ifs on purpose, not else-ifs: a stage that
                            // advances State lets the next matching stage run immediately.
                            if (pPackage.State == PACKAGE_STATE.PENDING_FILE_PERSISTENCE)
                            {
                                // All four conditions above must hold; otherwise nothing is done
                                // now and the package is retried on the next tick.
                                RecoverPackagePendingFilePersistence(pPackage, pPackageFolder, pMailItem);
                            }

                            if (pPackage.State == PACKAGE_STATE.PENDING_PACKAGE_CREATION)
                            {
                                RecoverPackagePendingCreation(pPackage, pMailItem);
                            }

                            if (pPackage.State == PACKAGE_STATE.PENDING_PACKAGE_UPLOAD)
                            {
                                RecoverPackagePendingUpload(pPackage, result);
                            }

                            if (pPackage.State == PACKAGE_STATE.PENDING_EMAIL_DELIVERY)
                            {
                                HandlePackagePendingEmailDelivery(pPackage);
                            }

                            if (pPackage.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE)
                            {
                                HandleUnrecoverableError(pPackage);
                            }
                        }
        }

        /// <summary>
        /// Checks if the package has been cancelled
        /// </summary>
        /// <param name="pPackage">Package to check</param>
        /// <param name="pMailItem">sends back correspoding mail item</param>
        /// <returns>True if the package had been cancelled</returns>
        private bool CancelledPackage(Package pPackage, ref Outlook.MailItem pMailItem)
        {
            // Starts as true, so if the delegate does not complete the package is treated as
            // cancelled and cleaned.
            Outlook.MailItem correspondingMail = null;
            bool cancelled = true;
            pMailItem = null;

            SendOrPostCallback pollForPackageCancelDelegate = delegate
                                                              {
                                                                  cancelled =
                                                                      CancelledPackageHelper(pPackage,
                                                                                             ref correspondingMail);
                                                              };

            // Send runs the Outlook lookup synchronously on the add-in's synchronization context,
            // so the results below are set once it returns.
            Addin.SyncContext.Send(pollForPackageCancelDelegate, null);

            pMailItem = correspondingMail;

            if (cancelled)
            {   //No mail exists with correct package ID, cancel the package
                Logger.Log.Info(String.Format(
                    "Could not find corresponding email for package, package ID {0}, package GUID {1}.  Cleaning package.",
                    pPackage.ID, pPackage.GUID));
                // A cancelled package is counted as not being a transmission error, then cleaned.
                _packageTransferManager.UpdateTransmissionErrorCount(pPackage, false);
                pPackage.Clean();
            }
            return cancelled;
        }
        private bool CancelledPackageHelper(Package pPackage, ref Outlook.MailItem pMailItem)
        {
            // The folder COM object is released when the using block ends.
            using (ComObjectWrapper<Outlook.MAPIFolder> sentFolder =
                       pPackage.GetFolderFromStore(Outlook.OlDefaultFolders.olFolderSentMail).WithComCleanup())
            {
                // Waiting for delivery, the mail may have left the outbox for the sent folder; in
                // every earlier state it waits in the outbox.
                if (pPackage.State == PACKAGE_STATE.PENDING_EMAIL_DELIVERY)
                    using (ComObjectWrapper<Outlook.Items> outboxItems = sentFolder.Resource.Items.WithComCleanup())
                    {   //If there is no email in the outbox, and the sent folder holds no items
                        // Cancelled only when the mail is not in the outbox and the sent folder
                        // holds no items at all.
                        if (!pPackage.GetCorrespondingEmailFromFolder(ref pMailItem, Outlook.OlDefaultFolders.olFolderOutbox) &&
                         outboxItems.Resource.Count==0)
                            return true;
                        //Otherwise continue
                        return false;
                    }
                //Else check the outbox because we are pending package upload
                if (!pPackage.GetCorrespondingEmailFromFolder(ref pMailItem, Outlook.OlDefaultFolders.olFolderOutbox))
                    return true;
                //Else continue
                return false;
            }
        }

		/// <summary>
		/// Iterate over all packages on system and reset their state
		/// </summary>
		private void ResetPackagesState()
		{
			// Called from the constructor, before the timer exists, so the only contention for
			// these locks is from other threads.
			ArrayList packageFolders = _workspace.GetPackageFolderListCopy();
			foreach (DirectoryInfo packageFolder in packageFolders)
			{   //Continue with recovery
				// A plain lock, unlike the timer scan: the reset waits for any holder so that
				// every package is reset.
				lock (packageFolder)
				{
					ResetPackageState(packageFolder);
				}
			}
		}

		/// <summary>
		/// Reset the packages state flags to be replayed
		/// </summary>
		/// <param name="packageFolder">The filesystem folder to search for packages</param>
		private void ResetPackageState(DirectoryInfo packageFolder)
		{
			Package package;
			// The success flag is ignored; only a non-null package is reset.
			Package.Deserialize(packageFolder, out package);
			if (package!=null)
			{
				package.Queued = false;
				package.TransmissionError = false;
				package.Serialize();
				// Locking the files follows the Serialize call, so the reset flags are written
				// first.
				_workspace.LockPackageFiles(package);
			}
		}

        /// <summary>
        /// Restart processing on a package that has not been fully persisted
        /// </summary>
        /// <param name="pPackage">The package being restarted</param>
        /// <param name="pPackageFolder">The workspace folder for this package</param>
        /// <param name="pMailItem">The corresponding mail item</param>
        private void RecoverPackagePendingFilePersistence(Package pPackage, DirectoryInfo pPackageFolder, Outlook.MailItem pMailItem)
        {
            // Resumes from the persist state saved in the package rather than starting over.
            Logger.Log.Info(String.Format("Recovering package pending file persistence, package GUID {0}", pPackage.GUID));
            //Have the persister restart where it left off. It will pick up where it left off using its PersistState
            SendOrPostCallback persistAttachmentsDelegate = delegate
                                                            {
                                                                // Only started here; this method returns without
                                                                // waiting for persistence to finish.
                                                                _preprocessor.PersistAttachmentsAsync
                                                                    (
                                                                        pPackage,
                                                                        pPackageFolder,
                                                                        pMailItem);
                                                            };

            // Runs on the add-in context because it works with the Outlook mail item.
            Addin.SyncContext.Send(persistAttachmentsDelegate, null);
        }

        /// <summary>
        /// Recover a package pending creation
        /// </summary>
        /// <param name="pPackage">Package to recover</param>
        /// <param name="pMailItem">The package email object</param>
        private void RecoverPackagePendingCreation(Package pPackage, Outlook.MailItem pMailItem)
        {
            // Built inside the delegate on the add-in context, where the Outlook mail item is
            // read.
            Entity.Email email;
            Logger.Log.Info(String.Format("Recovering package pending creation, package GUID {0}",
                                          pPackage.GUID));
            SendOrPostCallback reGetRecipientsDelegate = delegate
                                                         {
                                                             email = new Entity.Email(pMailItem);
                                                             //Have to keep a state copy of the Expanded recipients
                                                             //because for some reason MAPI screws up its ListEntries
                                                             //if we process them at any other time than the preview.
                                                             pPackage.SetExpandedRecipients(email);
                                                             //Set sender information for the processor.
                                                             //This is used by the processor to recover and resubmit
                                                             //The email.
                                                             pPackage.SetSender(email);
                                                         };

            // Recipients and sender must be set before the server-side package is created below.
            Addin.SyncContext.Send(reGetRecipientsDelegate, null);
            //Get the current server side policy
            _serverPolicy.GetPolicyFromServer();
            _preprocessor.CreateServerSidePackage(pPackage);
            //Store the package state, since we may not persist in its entirety.
            pPackage.Serialize();
        }

        /// <summary>
        /// Have upload manager pick up wherer preprocessor left off
        /// </summary>
        /// <param name="pPackage">The package being recovered</param>
        /// <param name="pPackageResult">The upload attempt result reread from the filesystem</param>
        private void RecoverPackagePendingUpload(Package pPackage, ServiceResult pPackageResult)
        {
            // The "pending delivery" wording in this message refers to this upload stage.
            Logger.Log.Info(String.Format("Recovering package pending delivery, package ID {0}, package GUID {1}",
                                            pPackage.ID, pPackage.GUID));
            // A stored result in a terminal state means the earlier upload can't continue; the
            // package goes back to creation with every file marked as not uploaded.
            if (pPackageResult != null && pPackageResult.IsTerminalState())
            {
                Logger.Log.Info("The package is in a terminal state, setting package state to pending package creation");
                // This state is picked up on the next tick, since the creation check has already
                // run in this pass.
                pPackage.State = PACKAGE_STATE.PENDING_PACKAGE_CREATION;
                ResetPackageFileUploadFlags(pPackage);
                pPackage.Serialize();
                // Returns without transferring; the upload restarts only after the package has
                // been created again.
                return;
            }
            //Else
            _packageTransferManager.TransferPackage(pPackage);
        }

        /// <summary>
        /// Clears both flags on every file so that a new upload sends all of them again.
        /// </summary>
        private void ResetPackageFileUploadFlags(Package pPackage)
        {
            foreach (PackageFile file in pPackage.Files)
            {
                file.Uploaded = false;
                file.UploadComplete = false;
            }
        }

        /// <summary>
        /// Pick up at a delivery attempt
        /// </summary>
        /// <param name="pPackage">The package being recovered</param>
        private void HandlePackagePendingEmailDelivery(Package pPackage)
        {   //Set the progress bar for the client view
            // Nothing is resent at this stage; only the progress display is completed.
            pPackage.View.ProgressMeter.Finish();
        }
        /// <summary>
        /// Clean the unrecoverable package and update the transmission error
        /// count
        /// </summary>
        /// <param name="pPackage">Package to clean</param>
        private void HandleUnrecoverableError(Package pPackage)
        {
            // Counted as a transmission error (true), unlike the cancelled case.
            _packageTransferManager.UpdateTransmissionErrorCount(pPackage,true);
        }
    }
}
