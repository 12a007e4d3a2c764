/*
 * Saves, removes and restores the attachments of an Outlook mail item, and hands surrogate,
 * unsafe, links and embedded handling to four helper objects. Persist reopens the message through
 * Redemption by entry ID and store ID. It saves each managed attachment into the package folder
 * under the next alias, and appends a PackageFile and the 1-based positions of embedded
 * attachments to lists the caller supplies. Remove deletes attachments from the message and
 * rewrites Package.EmbeddedAttachmentIndexes so the stored positions still match after each
 * deletion. COM objects are wrapped with WithComCleanup so they are released when each using block
 * ends.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;
using SharedAddin.Extensions;
using SharedAddin.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace SharedAddin.Entity
{
    public class Attachments
    {
        /// <summary>
        /// Surrogate files strictly smaller than this size are copied into the package folder by
        /// CopyFilesBelowSurrogateThreshold; files of this size or larger are left where they are.
        /// </summary>
        private const long SURROGATE_SIZE_THRESHOLD = 104857600; // 100 MB
        private const string MAIL_ITEM_FILE_EXTENSION = ".msg";
        /// <summary>
        /// Embedded mail items have their display name cut to this many characters before
        /// MAIL_ITEM_FILE_EXTENSION is appended.
        /// </summary>
        private const int MAX_MAIL_ITEM_FILE_NAME_LENGTH = 50;
        private readonly SurrogateAttachments _surrogateAttachments;
        private readonly EmbeddedAttachments _embeddedAttachments;
        private readonly UnsafeAttachments _unsafeAttachments;
        private readonly LinksAttachments _linksAttachments;
        private readonly MailItem _mailItem;
        /// <summary>
        /// Supplies the file name of each saved attachment; it advances only after a file is saved,
        /// so the aliases of consecutive PackageFiles follow one another.
        /// </summary>
        private readonly Alias _alias;

        public Attachments(MailItem pMailItem, Email pEmail)
        {
            _alias = new Alias();
            _mailItem = pMailItem;
            _unsafeAttachments = new UnsafeAttachments(pMailItem);
            _embeddedAttachments = new EmbeddedAttachments(pMailItem);
            _linksAttachments = new LinksAttachments(pMailItem, pEmail);
            _surrogateAttachments = new SurrogateAttachments(pMailItem, pEmail);
        }
        /// <summary>
        /// Appends to pFiles and pEmbeddedAttachmentIndexes without clearing them; the recorded
        /// indexes are 1-based positions in the Redemption attachments collection.
        /// </summary>
        public void Persist(Package pPackage, DirectoryInfo pPackageFolder, string pEntryId, string pStoreId, object pSessionMapiObject, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes)
        {
            bool manageEmbedded = pPackage.Settings.ManageEmbeddedAttachments;
            // A separate RDO session is bound to the caller's MAPI session object, and the message
            // is fetched by its IDs; both the message and its attachments collection are released
            // when the block ends.
            using(var wrappedRdoMail = GetRdoMailByIdentifier(pEntryId, pStoreId, pSessionMapiObject).WithComCleanup())
            using (var wrappedRdoAttachments = wrappedRdoMail.Resource.Attachments.WithComCleanup())
            {
                PersistHelper(wrappedRdoAttachments.Resource, pPackageFolder, manageEmbedded, pFiles, pEmbeddedAttachmentIndexes);
            }
        }
        public void CopyFilesBelowSurrogateThreshold(List<PackageFile> pFiles, DirectoryInfo pPackageFolder)
        {
            foreach (var packageFile in pFiles)
            {
                // Entries that are invalid, not surrogates, or at or above the threshold are
                // skipped and keep their current Path.
                if (packageFile.Valid && packageFile.IsSurrogate && packageFile.Size < SURROGATE_SIZE_THRESHOLD)
                {
                    CopyFileBelowSurrogateThreshold(packageFile, pPackageFolder);
                }
            }
        }
        /// <summary>
        /// Indexes are collected first and then removed from highest to lowest, because removing a
        /// lower index would shift every later one. With 2 and 4 queued, 4 goes first and 2 is
        /// still correct; doing 2 first would move the old 4 to 3.
        /// </summary>
        public void Remove(bool pRemoveEmbedded, Package pPackage)
        {
            var indexesToRemove = new List<int>();
            using(var wrappedRmdMailObject = GetCorrespondingRdoMailObject().WithComCleanup())
            using(var wrappedRdoAttachments = wrappedRmdMailObject.Resource.Attachments.WithComCleanup())
            {
                // Walks the attachments from last to first so each RemoveHelper call sees the
                // original 1-based position.
                for (int j = wrappedRdoAttachments.Resource.Count; j >= 1; j--)
                {
                    RemoveHelper(pRemoveEmbedded, pPackage, indexesToRemove, j);
                }
                // After sorting ascending, the loop below reads the list backwards, so removal
                // still runs from the highest index down.
                indexesToRemove.Sort();
                for (int j = indexesToRemove.Count - 1; j >= 0; j--)
                {
                    var indexToRemove = indexesToRemove[j];
                    wrappedRdoAttachments.Resource.Remove(indexToRemove);
                    // Each removal also shifts the stored embedded indexes, so the list stays
                    // aligned with the collection as it shrinks.
                    UpdateEmbeddedAttachmentIndexesList(pPackage, indexToRemove);
                }
                // The removals reach the store only through this Save on the RDO message.
                wrappedRmdMailObject.Resource.Save();
            }
        }

        /// <summary>
        /// Binds a new RDO session to Outlook's own MAPI session so the Outlook MailItem can be
        /// turned into the matching RDOMail.
        /// </summary>
        private RDOMail GetCorrespondingRdoMailObject()
        {
            using (var wrappedRdoSession = RedemptionLoader.new_RDOSession().WithComCleanup())
            using (var wrappedNamespace = _mailItem.Session.WithComCleanup())
            {
                wrappedRdoSession.Resource.MAPIOBJECT = wrappedNamespace.Resource.MAPIOBJECT;
                return (RDOMail)wrappedRdoSession.Resource.GetRDOObjectFromOutlookObject(_mailItem, true);
            }
        }

        /// <summary>
        /// Queues the attachment unless it is listed as embedded and pRemoveEmbedded is false; when
        /// the package has no embedded index list, nothing counts as embedded and every attachment
        /// is queued.
        /// </summary>
        private void RemoveHelper(bool pRemoveEmbedded, Package pPackage, List<int> indexesToRemove, int pIndex)
        {
            var isEmbedded = false;
            if (pPackage.EmbeddedAttachmentIndexes != null)
            {
                isEmbedded = pPackage.EmbeddedAttachmentIndexes.Contains(pIndex);
            }
            if (pRemoveEmbedded || !isEmbedded)
            {
                indexesToRemove.Add(pIndex);
            }
        }
        public void Restore()
        {
            _surrogateAttachments.Restore();
            _unsafeAttachments.Restore();
        }

        public void AttachLinksFile(Package pPackage, int pRecipientIndex, bool pSentItem)
        {
            _linksAttachments.Attach(pPackage, pRecipientIndex, pSentItem);
        }
        public void AttachSurrogates(string[] pFilePaths)
        {
            _surrogateAttachments.AttachFiles(pFilePaths);
        }
        public string AttachSecureSurrogate(string subject, MemoryStream ms)
        {
            return _surrogateAttachments.AttachSecureFile(subject, ms);
        }

        public bool HasSurrogate()
        {
            return _surrogateAttachments.HasSurrogate();
        }
        public bool IsSurrogate(Attachment pAttachment)
        {
            return _surrogateAttachments.IsSurrogate(pAttachment);
        }
        public void RemoveProperty(string pPropertySchemaName)
        {
            _surrogateAttachments.RemoveProperty(pPropertySchemaName);
        }
        public void RenameUnsafeAttachment(Attachment pAttachment)
        {
            _unsafeAttachments.Rename(pAttachment);
        }

        public bool IsUnsafeAttachment(Attachment pAttachment)
        {
            return _unsafeAttachments.IsUnsafeAttachment(pAttachment);
        }
        /// <summary>
        /// The surrogate suffix is checked first, and only one revert is applied; a name without
        /// either suffix is returned unchanged.
        /// </summary>
        public string GetOriginalDisplayName(Attachment pAttachment)
        {
            string displayName = pAttachment.DisplayName;
            if (_surrogateAttachments.HasSuffix(pAttachment))
            {
                _surrogateAttachments.RevertDisplayName(ref displayName);
            }
            else if (_unsafeAttachments.HasSuffix(pAttachment))
            {
                _unsafeAttachments.RevertDisplayName(ref displayName);
            }
            return displayName;
        }

        /// <summary>
        /// Returns one lower-cased extension per matching attachment, so two attachments of the
        /// same type give two entries. A null extension list or attachments without extensions give
        /// an empty array.
        /// </summary>
        public string[] FindExcludedTypes(string[] pExtensionList)
        {
            var result = new List<string>();
            using (var wrappedAttachments = _mailItem.Attachments.WithComCleanup())
            {
                foreach (var outlookAttachment in wrappedAttachments.Resource.ComLinq<Attachment>())
                {
                    var displayName = GetOriginalDisplayName(outlookAttachment);
                    var attachmentExtension = IOUtils.GetFileExtension(displayName).ToLower();

                    if (!string.IsNullOrEmpty(attachmentExtension) && pExtensionList != null)
                    {
                        if (pExtensionList.ContainsCaseInsensitive(attachmentExtension))
                        {
                            result.Add(attachmentExtension);
                        }
                    }
                }
            }
            return result.ToArray();  
        }


        /// <summary>
        /// Drops the removed index and lowers every larger index by one, then stores a new array on
        /// the package. For example, [2,5] becomes [2,4] when 3 is removed and [4] when 2 is
        /// removed. A null list is left null.
        /// </summary>
        private void UpdateEmbeddedAttachmentIndexesList(Package pPackage, int pIndexBeingRemoved)
        {
            List<int> embeddedAttachmentIndexesList = null;
            if (pPackage.EmbeddedAttachmentIndexes != null)
            {
                embeddedAttachmentIndexesList = new List<int>(pPackage.EmbeddedAttachmentIndexes);
                embeddedAttachmentIndexesList.Remove(pIndexBeingRemoved);
                for (var i = 0; i < embeddedAttachmentIndexesList.Count; i++)
                {
                    if (embeddedAttachmentIndexesList[i] > pIndexBeingRemoved)
                    {
                        embeddedAttachmentIndexesList[i]--;
                    }
                }
                pPackage.EmbeddedAttachmentIndexes = embeddedAttachmentIndexesList.ToArray();
            }
        }

        private void PersistHelper(RDOAttachments rdoAttachments, DirectoryInfo pPackageFolder, bool pManageEmbedded, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes)
        {
            // Redemption attachment indexes are 1-based, so the loop runs from 1 to Count
            // inclusive.
            for (int j = 1; j <= rdoAttachments.Count; j++)
            {
                using (var wrappedOutlookAttachment = rdoAttachments[j].WithComCleanup())
                {
                    PersistAttachment(wrappedOutlookAttachment.Resource, pPackageFolder, pManageEmbedded, pFiles, pEmbeddedAttachmentIndexes, j);
                }
            }
        }
        /// <summary>
        /// An embedded attachment's index is recorded even when the attachment itself is not saved,
        /// so Remove can later tell it apart.
        /// </summary>
        private void PersistAttachment(RDOAttachment pAttachment, DirectoryInfo pPackageFolder, bool pManageEmbedded, List<PackageFile> pFiles, List<int> pEmbeddedAttachmentIndexes, int pIndex)
        {
            var embedded = _embeddedAttachments.IsEmbedded(pAttachment);
            // The path is built from the current alias, which becomes the PackageFile alias; Next
            // is only called if the file is actually written.
            var filePath = Path.Combine(pPackageFolder.FullName, _alias.ToString());

            if (ManageAttachment(pAttachment, embedded, pManageEmbedded))
            {
                pAttachment.SaveAsFile(filePath);
                var fileInfo = new FileInfo(filePath);
                
                string displayName = GetDisplayName(pAttachment);
                // Only the unsafe-attachment suffix is reverted here, so the package records the
                // name the user gave the file.
                _unsafeAttachments.RevertDisplayName(ref displayName);

                var packageFile = new PackageFile(fileInfo, displayName, _alias.ToString());
                pFiles.Add(packageFile);
                _alias.Next();
            }
            if (embedded)
            {
                pEmbeddedAttachmentIndexes.Add(pIndex);
            }
        }
        private RDOMail GetRdoMailByIdentifier(string pEntryId, string pStoreId, object pSessionMapiObject)
        {
            using (var rdoSession = RedemptionLoader.new_RDOSession().WithComCleanup())
            {
                rdoSession.Resource.MAPIOBJECT = pSessionMapiObject;
                return rdoSession.Resource.GetMessageFromID(pEntryId, pStoreId, System.Type.Missing);
            }
        }
        /// <summary>
        /// Replaces any file already stored under the alias with a copy of the surrogate target. It
        /// sets Normal attributes so a read-only source does not make the copy read-only, then
        /// repoints the entry at the copy and marks it as a former surrogate.
        /// </summary>
        private void CopyFileBelowSurrogateThreshold(PackageFile pPackageFile, DirectoryInfo pPackageFolder)
        {
            var filePath = Path.Combine(pPackageFolder.FullName, pPackageFile.Alias);
            File.Delete(filePath);
            File.Copy(pPackageFile.Path, filePath);
            File.SetAttributes(filePath, FileAttributes.Normal);
            pPackageFile.Path = filePath;
            pPackageFile.IsSurrogate = false;
            pPackageFile.WasSurrogate = true;
        }
        /// <summary>
        /// For an embedded mail item, a 60-character subject keeps its first 50 characters, drops
        /// trailing spaces and gains ".msg"; other attachment types keep their display name as it
        /// is.
        /// </summary>
        private string GetDisplayName(RDOAttachment pAttachment)
        {
            var attachmentName = pAttachment.DisplayName;
            if (pAttachment.Type == rdoAttachmentType.olEmbeddeditem)
            {
                if (attachmentName.Length > MAX_MAIL_ITEM_FILE_NAME_LENGTH)
                {
                    attachmentName = attachmentName.Substring(0, MAX_MAIL_ITEM_FILE_NAME_LENGTH).Trim();
                }
                attachmentName = attachmentName + MAIL_ITEM_FILE_EXTENSION;
            }
            return attachmentName;
        }
        /// <summary>
        /// The links file is never managed; embedded attachments are managed only when the package
        /// settings ask for it, and all other attachments always are.
        /// </summary>
        private bool ManageAttachment(RDOAttachment pAttachment, bool pEmbedded, bool pManageEmbedded)
        {
            return !_linksAttachments.IsLinksAttachment(pAttachment.DisplayName) && (pManageEmbedded || !pEmbedded);
        }
    }
}
