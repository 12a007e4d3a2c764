/*
 * Bundles the package folder, the MAPI session object, the mail item's identifiers, the package
 * and its email into one object whose properties only the constructor sets, so they travel as a
 * single argument.
 */
using System.IO;
using SharedAddin.Entity;

namespace SharedAddin.Processors
{
    internal class PersistAttachmentsParams
    {
        public DirectoryInfo PackageFolder { get; private set; }
        public object SessionMapiObject { get; private set; }
        public string MailItemEntryId { get; private set; }
        public string MailItemStoreId { get; private set; }
        public Package Package { get; private set; }
        public Email Email { get; private set; }

        /// <summary>
        /// Stores each argument as given with no checks, so null arguments are accepted.
        /// </summary>
        public PersistAttachmentsParams(DirectoryInfo pPackageFolder, object pSessionMapiObject,
            string pMailItemEntryId, string pMailItemStoreId, Package pPackage, Email pEmail)
        {
            PackageFolder = pPackageFolder;
            SessionMapiObject = pSessionMapiObject;
            MailItemEntryId = pMailItemEntryId;
            MailItemStoreId = pMailItemStoreId;
            Package = pPackage;
            Email = pEmail;
        }
    }
}
