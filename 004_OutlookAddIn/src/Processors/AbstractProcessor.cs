/*
 * Provides the base for processors that undo an email's package processing. It holds the package
 * store, entity factory and Outlook application that subclasses share. ResetEmail strips three
 * add-in properties from a mail item and moves it into the Drafts folder of its own store. It then
 * reverts the item's delivery date, saves it, reopens it by entry ID and displays it. Finally
 * RemovePackage deletes the package folder and disposes the package view.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;

namespace OutlookAddIn.Processors
{
    public class AbstractProcessor
    {
        private const int PACKAGE_FAULT_LIMIT = 5;

        protected readonly IPackageStore _packageStore;
        protected readonly IEntityFactory _entityFactory;
        protected readonly Application _application;

        public AbstractProcessor(IPackageStore pPackageStore, IEntityFactory pEntityFactory, Application pApplication)
        {
            _packageStore = pPackageStore;
            _entityFactory = pEntityFactory;
            _application = pApplication;
        }

        /// <summary>
        /// pMailItem is passed by ref because Move returns a different item, so the caller's
        /// reference ends up pointing at the copy in Drafts; a null item only removes the package.
        /// </summary>
        protected void ResetEmail(ref MailItem pMailItem, IPackage pPackage, Application pApplication)
        {
            if (pMailItem == null)
            {
                RemovePackage(pPackage);
                return;
            }

            // The store ID is read before the move so the Drafts folder and the later
            // GetItemFromID lookup both target the item's original store.
            string storeId = ((MAPIFolder)pMailItem.Parent).StoreID;

            FolderManager folderManager = new FolderManager(pApplication);
            string newEntryId = string.Empty;

            using (ComObjectWrapper<MAPIFolder> draftFolder = folderManager.GetFolderFromStore(OlDefaultFolders.olFolderDrafts, storeId).WithComCleanup())
            {
                IEmail email = _entityFactory.CreateEmail(pMailItem);
                email.Properties.RemoveProperty(Properties.ProcessEmailTag);
                email.Properties.RemoveProperty(Properties.PackageGuidTag);
                email.Properties.RemoveProperty(Properties.IgnoreEmailTag);
                pMailItem = email.Move(draftFolder.Resource);            
                newEntryId = pMailItem.EntryID;

                // A fresh entity wraps the moved item, since the earlier one refers to the item as
                // it was before the move.
                email = _entityFactory.CreateEmail(pMailItem);
                email.DeliveryDate.Revert();
                email.Save();
            }

            // The moved item is fetched again by entry ID and store ID after the Drafts wrapper is
            // disposed, and shown non-modally.
            using (ComObjectWrapper<NameSpace> session = _application.Session.WithComCleanup())
            using (ComObjectWrapper<MailItem> movedItem = ((MailItem)session.Resource.GetItemFromID(newEntryId, storeId)).WithComCleanup())
            {
                if (movedItem.Resource != null)
                {
                    movedItem.Resource.Display(false);
                }
            }

            RemovePackage(pPackage);
        }

        protected void RemovePackage(IPackage pPackage)
        {
            // A null package does nothing; otherwise the folder is removed before the view is
            // hidden and then disposed.
            if (pPackage != null)
            {
                _packageStore.RemovePackageFolder(pPackage);

                //Dispose all view elements
                pPackage.View.DisplayView(false);
                pPackage.View.DisposeView();
            }
        }        
    }
}
