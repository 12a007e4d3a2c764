using Microsoft.Office.Interop.Outlook;
using SharedAddin.Log;

namespace MailExpressOutlook2010Addin.Entity
{
    internal partial class FolderManager
    {
        #region FolderManager Members

        /// <summary>
        /// Looks in pFolder for the message tagged with pPackageGuid; on success pMailItem is
        /// replaced through the ref parameter and true is returned.
        /// </summary>
        private bool GetCorrespondingEmailFromFolder(ref MailItem pMailItem, string pPackageGuid, MAPIFolder pFolder)
        {
            Logger.Log.Debug(string.Format("GetCorrespondingEmailFromFolder - searching folder {0}", pFolder.Name));
            return SharedAddin.Entity.Properties.FindByProperty(pFolder, SharedAddin.Entity.Properties.PackageGuidTag, pPackageGuid, ref pMailItem);
        }

        #endregion FolderManager Members
    }
}
