namespace SharedAddin.Entity
{
    #region Namespace Imports

    using Extensions;
    using Microsoft.Office.Interop.Outlook;

    #endregion

    /// <summary>
    /// This class represents the folder manager.
    /// </summary>
    internal class FolderManager : IFolderManager
    {
        /// <summary>
        /// This method returns the Outlook email corresponding to the EIP email.
        /// </summary>
        /// <param name="pMailItem">This is the email to label once it was located in the store.</param>
        /// <param name="pDefaultFolder">The default folder to search.</param>
        /// <param name="pStoreId">This is the store id of the store destined email.</param>
        /// <param name="pPackageGuid">This is the package guid.</param>
        /// <returns>True if the email was located, false otherwise.</returns>
        public bool GetCorrespondingEmailFromFolder(
             ref MailItem pMailItem,
            OlDefaultFolders pDefaultFolder,
            string pStoreId,
            string pPackageGuid)
        {
            // pStoreId is not used; the search always covers the session's default folder of the
            // requested type. Both COM wrappers are released when the search finishes.
            using (ComObjectWrapper<NameSpace> nameSpaceWrapper = Addin.Application.Session.WithComCleanup())
            using (ComObjectWrapper<MAPIFolder> locationFolderWrapper = nameSpaceWrapper.Resource.GetDefaultFolder(pDefaultFolder).WithComCleanup())
            {
                // pMailItem is passed by reference so FindByProperty can hand back the item whose
                // package guid tag matches.
                return Entity.Properties.FindByProperty(
                locationFolderWrapper.Resource,
                Entity.Properties.PackageGuidTag,
                pPackageGuid,
                ref pMailItem);
            }
        }

        /// <summary>
        /// This method gets a default folder of the session.
        /// </summary>
        /// <param name="pDefaultFolder">The default folder to open.</param>
        /// <param name="pStoreId">This is the store id of the .pst file.</param>
        /// <returns>The default folder of the session.</returns>
        public MAPIFolder GetFolderFromStore(
            OlDefaultFolders pDefaultFolder,
            string pStoreId)
        {
            using (ComObjectWrapper<NameSpace> nameSpaceWrapper = Addin.Application.Session.WithComCleanup())
            {
                // The returned folder is not wrapped, so the caller owns it and must release it.
                // pStoreId plays no part in choosing the folder.
                return nameSpaceWrapper.Resource.GetDefaultFolder(pDefaultFolder);
            }
        }

        /// <summary>
        /// This method gets the folders of a certain type in Outlook.  For instance the inbox.
        /// </summary>
        /// <param name="pDefaultFolder">The default folder to open.</param>
        /// <returns>An array of folders associates with the Outlook default folder type.</returns>
        public MAPIFolder[] GetAllFoldersOfType(OlDefaultFolders pDefaultFolder)
        {
            using (ComObjectWrapper<NameSpace> nameSpaceWrapper = Addin.Application.Session.WithComCleanup())
            {
                MAPIFolder folder = nameSpaceWrapper.Resource.GetDefaultFolder(pDefaultFolder);
                // Only one folder is ever returned: the session default for the requested type.
                return new[] { folder };
            }
        }
    }
}
