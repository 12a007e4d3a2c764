namespace SharedAddin.Entity
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;
    using Extensions;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Util;
    using Log;

    #endregion

    /// <summary>
    /// This class represents an unsafe attachment.
    /// </summary>
    public class UnsafeAttachments
    {
        /// <summary>
        /// This is the unsafe suffix.
        /// </summary>
        private static readonly string UNSAFE_SUFFIX = ".renameme";

        /// <summary>
        /// This is the unsafe attachment check.
        /// </summary>
        private readonly IUnsafeAttachmentCheck _unsafeAttachmentCheck;

        /// <summary>
        /// This is the mail item.
        /// </summary>
        private readonly MailItem _mailItem;

        /// <summary>
        /// A reference to a System Missing value for COM object interaction.
        /// </summary>
        private readonly object _missing = Type.Missing;

        /// <summary>
        /// This is the constructor for this class.
        /// </summary>
        /// <param name="pMailItem">This is the mail item used to (un)rename attachments.</param>
        public UnsafeAttachments(MailItem pMailItem)
        {
            // The check object comes from the factory, so the rules for unsafe extensions are
            // defined outside this class.
            _mailItem = pMailItem;
            _unsafeAttachmentCheck = EntityFactory.UnsafeAttachmentCheck();
        }

        /// <summary>
        /// This method renames an unsafe attachment.
        /// </summary>
        /// <param name="pAttachment">This is the unsafe attachment to rename.</param>
        public void Rename(Attachment pAttachment)
        {
            string attDisplayName = pAttachment.DisplayName;
            Logger.Log.Info(string.Format("Renaming unsafe attachment {0}", attDisplayName));

            try
            {
                // The extension is computed but not used; a null display name makes GetExtension
                // return null, ToLower then throws, and the catch logs it.
                string extension = Path.GetExtension(attDisplayName).ToLower();

                // create a temporary directory
                string tempFolder = IOUtils.CreateTempFolder();

                // append the unsafe suffix
                string newFileName = pAttachment.DisplayName + UNSAFE_SUFFIX;

                // generate the destination path
                string filePath = Path.Combine(tempFolder, newFileName);

                // save the attachment to a temp location, using the new file name
                pAttachment.SaveAsFile(filePath);

                // delete the original attachment
                pAttachment.Delete();

                // save the file to the original attachment, which renames it
                _mailItem.Attachments.Add(filePath, OlAttachmentType.olByValue, _missing, _missing);

                // delete the temp file we created
                File.Delete(filePath);

                // delete the temporary directory recursively
                Directory.Delete(tempFolder, true);
            }
            catch (System.Exception caughtException)
            {
                Logger.Log.Error(String.Format("Renaming unsafe attachment {0}", attDisplayName), caughtException);
            }
        }

        /// <summary>
        /// This method controls unrenaming of the unsafe attachments from the renamed
        /// list of attachments - it puts the file extensions back onto the attachements
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void Restore()
        {
            // create a temporary directory
            string tempFolder = IOUtils.CreateTempFolder();

            // The renamed attachments are gathered into a list first, because deleting and adding
            // while enumerating the live collection would change it under the loop.
            List<Attachment> attList = this.GetUnsafeAttachmentList();

            foreach (Attachment att in attList.ComLinq<Attachment>())
            {
                // get the original display name
                string displayName = att.DisplayName;
                // The original name is used as the file name on disk, so the re-added attachment
                // shows that name again.
                this.RevertDisplayName(ref displayName);

                // generate the destination path
                string filePath = Path.Combine(tempFolder, displayName);

                // save the attachment to a temp location, using the original name
                att.SaveAsFile(filePath);

                // delete the original attachment
                att.Delete();

                // save afile to the original attachment, which unrenames it
                using (_mailItem.Attachments.Add(filePath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup())
                {
                }
            }

            // delete the temporary directory recursively
            Directory.Delete(tempFolder, true);
        }

        /// <summary>
        /// This method returns true if the attachment is unsafe.
        /// </summary>
        /// <param name="pAttachment">This is the attachment to check for unsafety.</param>
        /// <returns>Returns true if the attachment has an unsafe extension and is not already
        /// properly renamed.</returns>
        public bool IsUnsafeAttachment(Attachment pAttachment)
        {
            // Delegates to the injected check; what counts as unsafe is decided there.
            return this._unsafeAttachmentCheck.IsUnsafeAttachment(pAttachment);
        }

        /// <summary>
        /// This method is used to see if the suffix was appended to the file already.
        /// </summary>
        /// <param name="pAttachment">This is the attachment.</param>
        /// <returns>True if the suffix was appended to the attachment, false otherwise.</returns>
        public bool HasSuffix(Attachment pAttachment)
        {
            // The comparison is culture-sensitive and case-sensitive, so a suffix in upper case is
            // not recognised.
            return pAttachment.DisplayName.EndsWith(UNSAFE_SUFFIX);
        }

        /// <summary>
        /// This method reverts a renamed file name to it's original file name.
        /// </summary>
        /// <param name="pDisplayName">
        /// On input, this is the new display name with the modified file extension;
        /// on output, it has the original display name.
        /// </param>
        public void RevertDisplayName(ref string pDisplayName)
        {
            // remove the added file extension, to revert to the original
            if (pDisplayName.EndsWith(UNSAFE_SUFFIX))
            {
                // After the EndsWith test the index is always found, and only the last occurrence
                // is removed, so "a.exe.renameme" becomes "a.exe".
                int removeIndex = pDisplayName.LastIndexOf(UNSAFE_SUFFIX);
                if (removeIndex >= 0)
                {
                    pDisplayName = pDisplayName.Remove(removeIndex);
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// This method gets the list of unsafe attachments so that they can be manipulated as a group.
        /// </summary>
        /// <returns>This is the list of unsafe attachments.</returns>
        private List<Attachment> GetUnsafeAttachmentList()
        {
            List<Attachment> attList = new List<Attachment>();

            // iterate the attachment list looking for renamed attachments
            foreach (Attachment att in this._mailItem.Attachments)
            {
                // if the file name suffix is present, we need to unrename the file
                if (this.HasSuffix(att))
                {
                    // Matching attachments are kept unreleased for Restore to use; all others are
                    // released here straight away.
                    attList.Add(att);
                }
                else
                {
                    // release the attachment as it is not needed
                    Extensions.ComCleanupExtensions.ReleaseComObject(att);
                }
            }

            return attList;
        }
        #endregion
    }
}
