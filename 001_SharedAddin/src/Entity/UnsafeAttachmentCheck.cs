using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Util;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Exception = System.Exception;

namespace SharedAddin.Entity
{
    /// <summary>
    /// Determine whether attachments are safe or unsafe.  An <b>unsafe</b> attachment is essentially one which will be
    /// stripped out at the Exchange server and thus will never be delivered to recipients.
    /// </summary>
    internal class UnsafeAttachmentCheck : IUnsafeAttachmentCheck
    {
        //Acts as a cached view to determine if attachment extensions are considered unsafe.  For those that which are thought to be unsafe
        //actual tests are done to determine if Exchange will allow the attachment.
        private static readonly List<string> _unsafeExtensionsList;

        // Acts as a cache of extensions which are known to be safe
        private static readonly List<string> _safeExtensionsList;

        /// <summary>
        /// The test item is moved into this folder, and the result is checked there.
        /// </summary>
        private readonly MAPIFolder _deletedItemsFolder;
        private readonly object _missing = Type.Missing;

        /// <summary>
        /// Determine whether attachments are safe or unsafe.  An <b>unsafe</b> attachment is essentially one which will be
        /// stripped out at the Exchange server and thus will never be delivered to recipients.
        /// </summary>
        public UnsafeAttachmentCheck()
        {
            // The session wrapper is released once the folder has been fetched.
            using (var session = ((_Application) Addin.Application).Session.WithComCleanup())
            {
                _deletedItemsFolder = ((_NameSpace) session.Resource).GetDefaultFolder(
                        OlDefaultFolders.olFolderDeletedItems);
            }
        }

        static UnsafeAttachmentCheck()
        {
            // The caches are static, so results are shared by every instance for the life of the
            // process.
            _unsafeExtensionsList = new List<string>();
            _safeExtensionsList = new List<string>();
        }

        /// <summary>
        /// Performs check to determine if attachment is deemed unsafe by Exchange.  Results are cached so that checks do
        /// not have to be performed repeatedly.  An example of this is the case where a .zip is considered safe, but a .txt
        /// file is not.  We would cache the results for .zip and .txt in order to test only one attachment among several with 
        /// these extensions.
        /// </summary>
        /// <param name="pAttachment">The attachment to determine if it is safe</param>
        /// <returns><c>true</c>If <c>pAttachment</c> is determined to be unsafe by Exchange; otherwise <c>false</c>.</returns>
        public bool IsUnsafeAttachment(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            string displayName = pAttachment.DisplayName;

            try
            {
                // Lowercasing lets ".TXT" and ".txt" share one cache entry.
                string extension = Path.GetExtension(displayName).ToLower();

                if (IsUnsafeAttachment(pAttachment, displayName, extension))
                {
                    // A detected unsafe extension is cached so later attachments skip the mail
                    // test.
                    UpdateExtensionList(_unsafeExtensionsList, extension);
                    return true;
                }
                // A safe result is cached in the same way.
                UpdateExtensionList(_safeExtensionsList, extension);
            }
            catch (Exception exc)
            {
                // On error the attachment counts as safe, and nothing is cached.
                Logger.Log.Error(
                    string.Format("Determining if attachment {0} is deemed unsafe", displayName), exc);
            }

            return false;
        }

        /// <summary>
        /// Performs check to determine if attachment is deemed unsafe by Exchange.  Results are cached so that checks do
        /// not have to be performed repeatedly.  An example of this is the case where a .zip is considered safe, but a .txt
        /// file is not.  We would cache the results for .zip and .txt in order to test only one attachment among several with 
        /// these extensions.
        /// </summary>
        /// <param name="pAttachment">The attachment to determine if it is safe</param>
        /// <param name="pDisplayName">File name and extension of the file</param>
        /// <param name="pExtension">The file extension of the file</param>
        /// <returns><c>true</c>If <c>pAttachment</c> is determined to be unsafe by Exchange; otherwise <c>false</c>.</returns>
        private bool IsUnsafeAttachment(Microsoft.Office.Interop.Outlook.Attachment pAttachment, string pDisplayName, string pExtension)
        {
            bool unsafeAttachment = false;

            if (string.IsNullOrEmpty(pExtension))
            {
                Logger.Log.Info(
                    string.Format("Attachment {0} does not have an extension and therefore is considered safe",
                    pDisplayName));

                return false;
            }

            /*Ignore tests and use cached results for known to be safe extensions*/
            else if (ExtensionInList(_safeExtensionsList, pExtension))
            {
                // The safe cache is checked before the unsafe cache, so an extension found in both
                // counts as safe.
                Logger.Log.Info(
                    string.Format("Attachment {0} has an extension which was found in the safe list and therefore the attachment is considered safe",
                                  pDisplayName));

                return false;
            }

                /*Use cached results for known to be unsafe extensions*/
            else if (ExtensionInList(_unsafeExtensionsList, pExtension))
            {
                Logger.Log.Info(
                    string.Format("Attachment {0} has an extension which was found in the unsafe list and therefore the attachment is considered unsafe",
                                  pDisplayName));

                return true;
            }

                /*Perform test to determine whether extension is considered safe*/
            else
            {
                Logger.Log.Info(
                    string.Format("Performing test to determine if attachment {0} is considered unsafe",
                    pDisplayName));

                // Only the first attachment with an uncached extension reaches this costly test.
                // The caller caches the result.
                unsafeAttachment = PerformUnsafeAttachmentTest(pDisplayName);

                if (unsafeAttachment)
                {
                    Logger.Log.Info(string.Format("Attachment {0} is considered unsafe", pDisplayName));
                }
                else
                {
                    Logger.Log.Info(string.Format("Attachment {0} is considered safe", pDisplayName));
                }
            }
            return unsafeAttachment;
        }

        /*
         NOTES:  
         This test was performed by running a number of Outlook tests attempting to ascertaining the behavior
         of the attachment via extension checking within Outlook.  Patterns were tried, such as "\.+$" for example 
         to detect a period (or multiple periods) as a suffix, but no success with regular expression handling was obtained.                  
         The conclusion at this time is that testing an Outlook generated email is the best way to ascertain whether 
         or not Outlook considers an attachment to be unsafe.
        */

        /// <summary>
        /// Determine if Exchange considers the file to be unsafe.  This test works by moving the mail item to the deleted 
        /// items folder and then testing whether the attachment is still present.
        /// </summary>
        /// <param name="pDisplayName">The name of the file (including extension) to test</param>
        /// <returns><c>true</c>If the file is considered unsafe; <c>false</c> otherwise.</returns>
        private bool PerformUnsafeAttachmentTest(string pDisplayName)
        {
            using (var tempMailItem = ((MailItem) ((_Application) Addin.Application).CreateItem(OlItemType.olMailItem)).WithComCleanup())
            {
                var tempPath = IOUtils.CreateTempFolder();
                // The file name part of the display name is used as the file name so the check below
                // compares the exact name.
                var fileName = Path.GetFileName(pDisplayName);
                var filePath = Path.Combine(tempPath, fileName);
                var unsafeAttachment = false;

                AttachDummyFile(filePath, tempMailItem.Resource);
                // Move returns the moved item; the checks and the cleanup use that returned item.
                using (var movedMailItem = ((MailItem) tempMailItem.Resource.Move(_deletedItemsFolder)).WithComCleanup())
                {
                    // The item is saved before its attachments are inspected.
                    movedMailItem.Resource.Save();
                    #region Test file extension results
                    //If we cannot find the dummy file, then we know that Outlook decided the file was "unsafe" and removed it.
                    if (!FileAttached(fileName, movedMailItem.Resource))
                    {
                        // A missing dummy attachment is taken to mean the extension is blocked.
                        unsafeAttachment = true;
                    }
                    #endregion
                    // The moved item is found again by entry ID and store ID and then deleted.
                    DeleteMailItemByEntryId(movedMailItem.Resource.EntryID, _deletedItemsFolder);
                    // This non-recursive delete needs an empty folder. AttachDummyFile has already
                    // removed the dummy file.
                    Directory.Delete(tempPath);
                }
                return unsafeAttachment;
            }
        }

        /// <summary>
        /// Remove the temporary move of a mail item to the designated folder used for testing whether
        /// of an attachment is unsafe.
        /// </summary>
        /// <param name="pEntryId">The entry ID of the mail item to delete</param>
        /// <param name="pFolder">The folder where the current temporary mail item of interest is located</param>
        void DeleteMailItemByEntryId(string pEntryId, MAPIFolder pFolder)
        {
            using (var session = ((_Application) Addin.Application).Session.WithComCleanup())
            {
                using (var item = ((MailItem) ((_NameSpace) session.Resource).GetItemFromID(pEntryId, pFolder.StoreID)).WithComCleanup())
                {
                    item.Resource.Delete();
                }
            }
        }

        /// <summary>
        /// Create a temporary file and attach it to the specified attachment.  This method will clean up the file
        /// after attachment (which involves removing it from the file system since its only purpose was to allow
        /// itself to be attached as a dummy file for attachment extension consideration
        /// </summary>
        /// <param name="pPath">Path to the dummy file.</param>
        /// <param name="pTempMailItem">Mail item to attach the dummy file to</param>
        private void AttachDummyFile(string pPath, MailItem pTempMailItem)
        {
            // The file is empty because only its name matters to the test.
            var stream = File.Create(pPath);
            stream.Close();

            using (var attachments = pTempMailItem.Attachments.WithComCleanup())
            {
                using(attachments.Resource.Add(pPath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup()) {}
            }
            // The file can be deleted because Add has already copied it into the item.
            File.Delete(pPath);
        }

        /// <summary>
        /// Determine if an attachment is present on a file
        /// </summary>
        /// <param name="pFileName">File name to search for</param>
        /// <param name="pTempMailItem">Mail item to look at the attachments for</param>
        private bool FileAttached(string pFileName, MailItem pTempMailItem)
        {
            using (var attachments = pTempMailItem.Attachments.WithComCleanup())
            {
                foreach (var attachment in attachments.Resource.ComLinq<Attachment>())
                {
                    // Equals is an ordinal, case-sensitive comparison of the whole name.
                    if (pFileName.Equals(attachment.DisplayName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Add an extension to the given extension cache if it is not yet present.
        /// </summary>
        /// <param name="pExtensionList">List to update with the attachment extension</param>
        /// <param name="pExtension">The extension</param>
        private void UpdateExtensionList(List<string> pExtensionList, string pExtension)
        {
            // The lists are static and shared, so adds are locked on the list itself.
            lock (pExtensionList)
            {
                // Duplicates and empty extensions are never stored.
                if (!string.IsNullOrEmpty(pExtension) && !pExtensionList.Contains(pExtension))
                {
                    pExtensionList.Add(pExtension);
                }
            }
        }

        /// <summary>
        /// Determine if a given extension is present in the given extension cache.
        /// </summary>
        /// <param name="pExtensionList">List to check for the extension</param>
        /// <param name="pExtension">Extension to check against results cached in the extension list</param>
        /// <returns><c>true</c>If the extension in question is in the list; <c>false</c> otherwise.</returns>
        private bool ExtensionInList(List<string> pExtensionList, string pExtension)
        {
            lock (pExtensionList)
            {
                return pExtensionList.Contains(pExtension);
            }
        }
    }
}
