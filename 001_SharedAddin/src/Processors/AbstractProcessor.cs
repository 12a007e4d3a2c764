#region

using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Upload;

#endregion

namespace SharedAddin.Processors
{
    /// <summary>
    /// Parent class for all processors
    /// </summary>
    public class AbstractProcessor
    {
        /// <summary>
        /// A package is given up after five non-recoverable results.
        /// </summary>
        private const int PACKAGE_FAULT_LIMIT = 5;

        /// <summary>
        /// This has a side effect: each call with a non-recoverable result adds one fault, so
        /// calling it twice for one failure counts twice. Example: four earlier faults plus one
        /// more gives 5, which returns true.
        /// </summary>
        protected bool IsPackageUnrecoverable(Package pPackage)
        {
            if (!pPackage.Result.IsRecoverable())
            {
                pPackage.FaultCount++;
            }

            return pPackage.FaultCount >= PACKAGE_FAULT_LIMIT;
        }

        /// <summary>
        /// pMailItem is passed by ref because Move returns a new item, and the caller's reference
        /// is replaced by the drafts copy. With a null mail item, only the package is removed.
        /// </summary>
        protected void ResetEmail(ref MailItem pMailItem, Package pPackage, PackageTransferManager pTransferManager)
        {
            if (pMailItem != null)
            {
                // The drafts folder is taken from the same store the mail currently sits in.
                string inboxStoreId = ((MAPIFolder)pMailItem.Parent).StoreID;

                // reset mailPath
                string mailPath = string.Empty;

                // Find the drafts folder
                IFolderManager folderManager = EntityFactory.FolderManager();
                using (ComObjectWrapper<MAPIFolder> draftsFolder = folderManager.GetFolderFromStore(OlDefaultFolders.olFolderDrafts, inboxStoreId).WithComCleanup())
                {
                    // Remove the properties from the email
                    Email email = new Email(pMailItem);
                    // The process tag is what the outbox scan filters on, so removing it keeps the
                    // drafts copy from being picked up again.
                    email.Properties.RemoveProperty(Properties.ProcessEmailTag);
                    email.Properties.RemoveProperty(Properties.PackageGuidTag);
                    email.Properties.RemoveProperty(Properties.IgnoreEmailTag);

                    // Move mail to drafts
                    pMailItem = email.Move(draftsFolder.Resource);
                    // The moved item's EntryID is used below to reopen it from the session.
                    mailPath = pMailItem.EntryID;

                    // Now revert delivery date, and save to prevent out of order and protected indicators
                    email = new Email(pMailItem);
                    email.DeliveryDate.Revert();

                    // Fixed issue causing protected email indicator
                    // to be displayed for unprotected emails;
                    // by not saving the email on Outlook 2003
                    if (Addin.OutlookMajorVersion != 11)
                    {
                        email.Save();
                    }
                }

                // Access the mail item at new location in drafts
                using (ComObjectWrapper<NameSpace> session = Addin.Application.Session.WithComCleanup())
                {
                    // The item is reopened by EntryID and store. Display(false) opens it without
                    // blocking.
                    using (ComObjectWrapper<MailItem> message = ((MailItem)session.Resource.GetItemFromID(mailPath, inboxStoreId)).WithComCleanup())
                    {
                        if (message.Resource != null)
                            message.Resource.Display(false);
                    }
                }
            }

            // Remove package
            RemovePackage(pPackage, pTransferManager);
        }

        /// <summary>
        /// A null package is ignored. Otherwise its error count is updated and its folder removed,
        /// then its view is hidden and disposed, in that order.
        /// </summary>
        protected void RemovePackage(Package pPackage, PackageTransferManager pTransferManager)
        {
            if (pPackage != null)
            {
                pTransferManager.UpdateTransmissionErrorCount(pPackage, false);
                Workspace.Instance.RemovePackageFolder(pPackage);
                pPackage.View.DisplayView(false);
                pPackage.View.DisposeView();
            }
        }
    }
}
