/*
 * Does the same work as the Outlook-object attachment handler, but reads and removes attachments
 * through Redemption RDO objects instead. Persist opens the message by its entry ID and store ID,
 * using an RDOSession bound to the supplied MAPI session object. It saves each managed attachment
 * under the current alias and records embedded positions in the caller's lists. Remove looks up
 * the RDO counterpart of Email.MailItem, deletes the chosen attachments from the highest index
 * down, and saves the RDO message. Surrogate, unsafe-name and links-file work is passed to
 * helpers, and each helper receives this instance in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using global::Redemption;
using global::Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace OutlookAddIn.Entity {
    public class AttachmentsRd : IAttachments
    {
        /// <summary>
        /// 104857600 bytes equals 100 MiB. Surrogate files below this size get copied into the
        /// package folder.
        /// </summary>
        private const long SURROGATE_SIZE_THRESHOLD = 104857600;
        private const string MAIL_ITEM_FILE_EXTENSION = ".msg";
        private const int MAX_MAIL_ITEM_FILE_NAME_LENGTH = 50;

        private readonly ISurrogateAttachments _surrogateAttachments;
        private readonly IEmbeddedAttachments _embeddedAttachments;
        private readonly IUnsafeAttachments _unsafeAttachments;
        private readonly ILinksAttachments _linksAttachments;
        private readonly IAlias _alias;

        /// <summary>
        /// Remove, and the helpers given this instance, reach the Outlook item through this
        /// property. It must be assigned before they are used.
        /// </summary>
        public IEmail Email { get; set; }

        public AttachmentsRd (
            ISurrogateAttachments pSurrogateAttachments, IEmbeddedAttachments pEmbeddedAttachments,
            IUnsafeAttachments pUnsafeAttachments, ILinksAttachments pLinksAttachments,
            IAlias pAlias) {
            
            _surrogateAttachments    = pSurrogateAttachments;
            // The helpers hold this instance and read Email from it, so this constructor must run
            // before they are used.
            _surrogateAttachments.SetAttachments (this);

            _embeddedAttachments     = pEmbeddedAttachments;

            _unsafeAttachments       = pUnsafeAttachments;
            _unsafeAttachments.SetAttachments (this);

            _linksAttachments        = pLinksAttachments;
            _linksAttachments.SetAttachments (this);

            _alias                   = pAlias;

        }

        public void Persist (
            IPackage pPackage, DirectoryInfo pPackageFolder, string pEntryId, string pStoreId, object pSessionMapiObject,
            List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes) {
            
            // Unlike the Outlook-object version, this method does not use Email at all. The
            // message is located only from the identifiers and the MAPI session object passed in.
            bool manageEmbedded = pPackage.Settings.ManageEmbeddedAttachments;
            using (ComObjectWrapper<RDOMail> rdoMail = GetRdoMailByIdentifier (pEntryId, pStoreId, pSessionMapiObject).WithComCleanup ()) {
                using (ComObjectWrapper<RDOAttachments> attachments = rdoMail.Resource.Attachments.WithComCleanup ()) {
                    PersistHelper (attachments.Resource, pPackageFolder, manageEmbedded, pFiles, pEmbeddedAttachmentIndexes);
                }
            }
        }

        /// <summary>
        /// Only valid surrogates under 100 MiB are copied. The others keep pointing at their
        /// surrogate paths.
        /// </summary>
        public void CopyFilesBelowSurrogateThreshold (List<PackageFile> pFiles, DirectoryInfo pPackageFolder) {
            foreach (PackageFile packageFile in pFiles) {
                if (packageFile.Valid && packageFile.IsSurrogate &&
                    packageFile.Size < SURROGATE_SIZE_THRESHOLD) {
                    CopyFileBelowSurrogateThreshold (packageFile, pPackageFolder);
                }
            }
        }

        /// <summary>
        /// Attachments whose index appears in the package's embedded list survive unless
        /// pRemoveEmbedded is true.
        /// </summary>
        public void Remove (bool pRemoveEmbedded, IPackage pPackage) {

            List<int> indexesToRemove = new List<int> ();
            using (ComObjectWrapper<RDOMail> rdoMail = GetCorrespondingRdoMailObject ().WithComCleanup ()) {
                using (ComObjectWrapper<RDOAttachments> attachments = rdoMail.Resource.Attachments.WithComCleanup()) {
                    // The scan runs from Count down to 1, so the collected indexes come out in
                    // descending order.
                    for (int index = attachments.Resource.Count; index >= 1; index--) {
                        RemoveHelper (pRemoveEmbedded, pPackage, indexesToRemove, index);
                    }
                    // After sorting ascending, the loop below reads the list from its last
                    // element, so removals still start at the highest index.
                    indexesToRemove.Sort ();
                    for (int index = indexesToRemove.Count - 1; index >= 0; index--) {
                        int toRemove = indexesToRemove[index];
                        // Deleting the higher positions first keeps the lower positions valid
                        // within the RDO attachment collection.
                        attachments.Resource.Remove (toRemove);
                        UpdateEmbeddedAttachmentIndexesList (pPackage, toRemove);
                    }
                    // Nothing is written to the message until Save is called on the RDO message.
                    rdoMail.Resource.Save ();
                }
            }
        }

        /// <summary>
        /// Binds a new RDOSession to the MAPI object of the Outlook item's own session, then asks
        /// it for the RDO object that matches Email.MailItem.
        /// </summary>
        private RDOMail GetCorrespondingRdoMailObject () {
            using (ComObjectWrapper<RDOSession> rdoSession = global::Redemption.RedemptionLoader.new_RDOSession().WithComCleanup()) {
                using (ComObjectWrapper<NameSpace> olNamespace = Email.MailItem.Session.WithComCleanup ()) {
                    // The RDO session needs the Outlook session's MAPI object before it can
                    // resolve Outlook items.
                    rdoSession.Resource.MAPIOBJECT = olNamespace.Resource.MAPIOBJECT;
                    return (RDOMail) rdoSession.Resource.GetRDOObjectFromOutlookObject (Email.MailItem, true);
                }
            }
        }

        /// <summary>
        /// If the package has no embedded-index list, no index is treated as embedded and each
        /// index is queued for removal.
        /// </summary>
        private void RemoveHelper (bool pRemoveEmbedded, IPackage pPackage, List<int> indexesToRemove, int pIndex) {
            bool isEmbedded = false;
            if (pPackage.EmbeddedAttachmentIndexes != null) {
                isEmbedded = pPackage.EmbeddedAttachmentIndexes.Contains (pIndex);
            }
            if (pRemoveEmbedded || ! isEmbedded) {
                indexesToRemove.Add (pIndex);
            }
        }

        public void Restore () {
            // Surrogate restoration happens first, then the unsafe-attachment restoration.
            _surrogateAttachments.Restore ();
            _unsafeAttachments.Restore ();
        }

        public void AttachLinksFile (IPackage pPackage, string pEmailAddress, bool pSentItem) {
            _linksAttachments.Attach (pPackage, pEmailAddress, pSentItem);
        }

        public void AttachSurrogates (string[] pFilePaths) {
            _surrogateAttachments.AttachFiles (pFilePaths);
        }

        public bool HasSurrogate () {
            return _surrogateAttachments.HasSurrogate ();
        }

        public bool IsSurrogate (Attachment pAttachment) {
            return _surrogateAttachments.IsSurrogate (pAttachment);
        }

        public void RemoveProperty (string pPropertySchemaName) {
            _surrogateAttachments.RemoveProperty (pPropertySchemaName);
        }

        public void RenameUnsafeAttachment (Attachment pAttachment) {
            _unsafeAttachments.Rename (pAttachment);
        }

        public bool IsUnsafeAttachment (Attachment pAttachment) {
            return _unsafeAttachments.IsUnsafeAttachment (pAttachment);
        }
        
        /// <summary>
        /// When both helpers report a suffix, only the surrogate helper reverts the name.
        /// </summary>
        public string GetOriginalDisplayName (Attachment pAttachment) {
            string result = pAttachment.DisplayName;

            if (_surrogateAttachments.HasSuffix (pAttachment)) {
                _surrogateAttachments.RevertDisplayName (ref result);
            }
            else if (_unsafeAttachments.HasSuffix (pAttachment)) {
                _unsafeAttachments.RevertDisplayName (ref result);
            }

            return result;
        }

        /// <summary>
        /// Keeps the stored embedded positions in line with the attachments that remain. For
        /// example, [1,4,6] after removing 3 becomes [1,3,5], and after removing 4 it becomes
        /// [1,5].
        /// </summary>
        private void UpdateEmbeddedAttachmentIndexesList (
            IPackage pPackage, int pIndexBeingRemoved) {
            List<int> indexes = null;
            if (pPackage.EmbeddedAttachmentIndexes != null) {
                indexes = new List<int> (pPackage.EmbeddedAttachmentIndexes);
                indexes.Remove (pIndexBeingRemoved);
                for (int i = 0; i < indexes.Count; i++) {
                    if (indexes[i] > pIndexBeingRemoved) {
                        indexes[i]--;
                    }
                }
                pPackage.EmbeddedAttachmentIndexes = indexes.ToArray ();
            }
        }

        private void PersistHelper (
            RDOAttachments rdoAttachments, DirectoryInfo pPackageFolder, bool pManageEmbedded,
            List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes) {
            // Positions start at 1, matching the indexes that Remove later uses.
            for (int i = 1; i <= rdoAttachments.Count; i++) {
                using (ComObjectWrapper<RDOAttachment> attachment = rdoAttachments[i].WithComCleanup ()) {
                    PersistAttachment (attachment.Resource, pPackageFolder, pManageEmbedded, pFiles, pEmbeddedAttachmentIndexes, i);
                }
            }
        }

        private void PersistAttachment (
            RDOAttachment pAttachment, DirectoryInfo pPackageFolder, bool pManageEmbedded,
            List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes, int pIndex) {
            // Embedded status is worked out by whichever IEmbeddedAttachments implementation is
            // injected. Here it receives an RDOAttachment.
            bool embedded = _embeddedAttachments.IsEmbedded (pAttachment);
            // The file is named with the alias as it stands before this attachment, so the name
            // matches the alias stored in the PackageFile.
            string path = Path.Combine (pPackageFolder.FullName, _alias.ToString ());

            // The links attachment is always skipped. Embedded attachments are saved only when the
            // package settings ask for it.
            if (ManageAttachment (pAttachment, embedded, pManageEmbedded)) {
                pAttachment.SaveAsFile (path);
                FileInfo fileInfo = new FileInfo (path);
                string displayName = GetDisplayName (pAttachment);
                // Strips any unsafe-attachment suffix, so the package keeps the name the sender
                // gave.
                _unsafeAttachments.RevertDisplayName (ref displayName);
                PackageFile packageFile = new PackageFile (fileInfo, displayName, _alias.ToString ());
                pFiles.Add (packageFile);
                // The alias counter moves only after a save, so saved files receive consecutive
                // names.
                _alias.Next ();
            }

            // Embedded positions are collected for every attachment, whether or not it was saved.
            if (embedded) {
                pEmbeddedAttachmentIndexes.Add (pIndex);
            }
        }
        
        /// <summary>
        /// Opens the message from its entry ID and store ID through a new RDOSession bound to the
        /// given MAPI session object.
        /// </summary>
        private RDOMail GetRdoMailByIdentifier (string pEntryId, string pStoreId, object pSessionMapiObject) {
            using (ComObjectWrapper<RDOSession> rdoSession = RedemptionLoader.new_RDOSession().WithComCleanup()) {
                rdoSession.Resource.MAPIOBJECT = pSessionMapiObject;
                return rdoSession.Resource.GetMessageFromID (pEntryId, pStoreId);
            }
        }

        private void CopyFileBelowSurrogateThreshold (IPackageFile pPackageFile, DirectoryInfo pPackageFolder) {
            string newLocation = Path.Combine (pPackageFolder.FullName, pPackageFile.Alias);
            // File.Delete does nothing when the file is missing. Deleting first lets the File.Copy
            // call below succeed even if a file already exists at that path.
            File.Delete (newLocation);
            File.Copy (pPackageFile.Path, newLocation);
            // Resets the copy's attributes to Normal, so copied attributes such as read-only do
            // not remain.
            File.SetAttributes (newLocation, FileAttributes.Normal);
            pPackageFile.Path              = newLocation;
            pPackageFile.IsSurrogate       = false;
            pPackageFile.WasSurrogate      = true;
        }

        /// <summary>
        /// Only embedded-item attachments are changed. An 80-character name becomes its first 50
        /// characters, trimmed, followed by ".msg".
        /// </summary>
        private string GetDisplayName (RDOAttachment pAttachment) {
            string result = pAttachment.DisplayName;
            if (pAttachment.Type == rdoAttachmentType.olEmbeddedItem) {
                if (result.Length > MAX_MAIL_ITEM_FILE_NAME_LENGTH) {
                    result = result.Substring (0, MAX_MAIL_ITEM_FILE_NAME_LENGTH).Trim ();
                }
                result += MAIL_ITEM_FILE_EXTENSION;
            }
            return result;
        }

        /// <summary>
        /// The check is true only when the display name does not match the links pattern, and the
        /// attachment is either not embedded or embedded attachments are managed.
        /// </summary>
        private bool ManageAttachment (RDOAttachment pAttachment, bool pEmbedded, bool pManageEmbedded) {
            return ! _linksAttachments.IsLinksAttachment (pAttachment.DisplayName) && (pManageEmbedded || ! pEmbedded);
        }
    }
}
