using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Settings;
using SharedAddin.Util;
using Exception = System.Exception;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Entity
{
    /// <summary>
    /// Provides Links.txt attachment handling when the "Links Only" attachment handling option is used when
    /// processing emails for Gallerel delivery.
    /// </summary>
    public class LinksAttachments
    {
        /// <summary>
        /// The configured links file name holds this token, and the token is replaced by the
        /// package ID.
        /// </summary>
        private const string LINKS_ATTACHMENT_FILE_NAME_VAR = "${AttachmentNamePattern}";
        private readonly MailItem _mailItem;
        private readonly Email _email;
        private readonly object _missing = Type.Missing;

        /// <summary>
        /// Provides Links.txt attachment handling when the "Links Only" attachment handling option is used when
        /// processing emails for Gallerel delivery.
        /// </summary>
        /// <param name="pMailItem">The mail item the action will be performed on</param>
        /// <param name="pEmail">Encapsulates mail item specific terms and conditions</param>
        public LinksAttachments(MailItem pMailItem, Email pEmail)
        {
            _email = pEmail;
            _mailItem = pMailItem;
        }

        /// <summary>
        /// Add a Links.txt file named with mailscan unique ID which contains a templated value with links to the one or more attachments which were stored on the
        /// Gallerel server and can be accessed by the recipient.
        /// </summary>
        /// <param name="pPackage">Contains metadata relative to all files related to a given compose email sent by a given sender.
        /// This transaction may go through several steps to process for upload (delete original attachments, convert to surrogates
        /// for the uploadable files, replace body tokens with links, etc.) and will not be completed until all uploaded files are processed
        /// and the email is sent.</param>
        /// <param name="pRecipientIndex">The recipient index to generate a Secure Pass URL for</param>
        /// <param name="pSentItem">True if this email was sent by the user</param>
        public void Attach(Package pPackage, int pRecipientIndex, bool pSentItem)
        {
            // With no files there is nothing to link, so no links attachment is written or added.
            if (pPackage.Files != null && pPackage.Files.Length > 0)
            {

                // The template is expanded for one recipient index before it is written, so the
                // file content can differ per recipient.
                string contents = _email.Body.ReplaceTemplateVariables(pPackage,
                    pPackage.LinksAttachmentTemplate, pRecipientIndex, pSentItem);

                // Failures are logged and not rethrown, so the caller carries on without a links
                // attachment.
                try
                {
                    string path;
                    // Persist sets the path even when the package folder does not exist and no
                    // file is written. Add then fails and ends up in the catch.
                    Persist(pPackage, contents, out path);
                    using (var attachments = _mailItem.Attachments.WithComCleanup())
                    {
                        // The empty using block releases the COM attachment object returned by
                        // Add.
                        using (attachments.Resource.Add(path, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup()) {}
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Attaching links attachment", ex);
                }
            }
        }

        /// <summary>
        /// Identify those attachments which are link attachments
        /// </summary>
        /// <param name="pFileName">The file name of the attachment to inspect</param>
        /// <returns><code>true</code> if the attachment in question is a links attachment</returns>
        public bool IsLinksAttachment(string pFileName)
        {
            // The whole pattern is escaped first so dots and other characters in the configured
            // name match literally.
            string pattern = Regex.Escape(GetLinksAttachmentPattern());
            // The escaped token is swapped for exactly 40 characters, so
            // "links_${AttachmentNamePattern}.txt" becomes "links_.{40}\.txt". The pattern is not
            // anchored, so it can match anywhere in the file name.
            pattern = pattern.Replace(Regex.Escape(LINKS_ATTACHMENT_FILE_NAME_VAR), @".{40}");
            var regExPattern = new Regex(pattern);

            return regExPattern.IsMatch(pFileName);
        }

        /// <summary>
        /// Persist the contents to disk
        /// </summary>
        /// <param name="pPackage">Contains metadata relative to all files related to a given compose email sent by a given sender.
        /// This transaction may go through several steps to process for upload (delete original attachments, convert to surrogates
        /// for the uploadable files, replace body tokens with links, etc.) and will not be completed until all uploaded files are processed
        /// and the email is sent.</param>
        /// <param name="pAttachmentContents">The contents to persist to disk - contents such as a secure pass URL template variable and other templated variables which will later be expanded</param>
        /// <param name="pPath">The path to the file which was persisted</param>
        private void Persist(Package pPackage, string pAttachmentContents, out string pPath)
        {
            var files = pPackage.GetFolder();
            string name = GetName(pPackage);
            // GetBytes emits no byte order mark, so the file holds raw UTF-8 bytes only.
            var enc = new UTF8Encoding();

            pPath = Path.Combine(files.FullName, name);
            // The file is written only when the package folder exists.
            if(files.Exists)
            {
                // File.Create overwrites any existing file with the same name.
                using (var fs = File.Create(pPath))
                {
                    // The byte count equals the length of the GetBytes array, so the whole text is
                    // written.
                    fs.Write(enc.GetBytes(pAttachmentContents), 0, enc.GetByteCount(pAttachmentContents));
                }
            }
        }

        /// <summary>
        /// Get the name based on the package ID
        /// </summary>
        /// <param name="pPackage">Contains metadata relative to all files related to a given compose email sent by a given sender.
        /// This transaction may go through several steps to process for upload (delete original attachments, convert to surrogates
        /// for the uploadable files, replace body tokens with links, etc.) and will not be completed until all uploaded files are processed
        /// and the email is sent.</param>
        /// <returns>The Links.txt file name <code>mailexpress_links_attachment_#####_#####_###.txt</code> which has had the Package's ID inserted into it.  The ID may be of variable length.</returns>
        private string GetName(Package pPackage)
        {
            // This is a literal replace, so an ID of any length fits. IsLinksAttachment, however,
            // recognises only 40-character IDs.
            return GetLinksAttachmentPattern().Replace(LINKS_ATTACHMENT_FILE_NAME_VAR, pPackage.ID);
        }

        /// <summary>
        /// Get the file name pattern for the Links.txt file.  The <code>${AttachmentNamePattern}</code> token in the configuration file name is
        /// replaced with the Package's ID. 
        /// </summary>
        /// <returns>A configuration value of <code>mailexpress_links_attachment_${AttachmentNamePattern}.txt</code> will return <code>mailexpress_links_attachment_#####_#####_###.txt</code> with the repaced package ID</returns>
        private string GetLinksAttachmentPattern()
        {
            // The settings are read under a lock on the shared singleton instance.
            lock (ServerPolicy.Instance)
            {
                return ServerPolicy.Instance.Settings.LinksAttachmentPattern;
            }
        }
    }

    /// <summary>
    /// Provide surrogate attachment handling
    /// </summary>
    public class SurrogateAttachments
    {
        /// <summary>
        /// Used as an attachment type suffix ".mailexpress"
        /// </summary>
        public static readonly string Suffix = ".mailexpress";
        /// <summary>
        /// This extension marks the secure package file that AttachSecureFile writes.
        /// </summary>
        private const string MESM_FILE_EXT = ".mesm";

        /// <summary>
        /// The property name for the last modified mailexpress attachment
        /// </summary>
        public const string LastModifiedPropertySchemaName = "http://schemas.microsoft.com/mapi/string/{09219511-764E-408c-8144-DD7293B9DA13}/MailExpressLastModified";

        private readonly MailItem _mailItem;
        private readonly Email _email;
        private readonly object _missing = Type.Missing;

        /// <summary>
        /// Provide surrogate attachment handling
        /// </summary>
        /// <param name="pMailItem">The mail item the action will be performed on</param>
        /// <param name="pEmail">Encapsulates mail item specific terms and conditions</param>
        public SurrogateAttachments(MailItem pMailItem, Email pEmail)
        {
            _mailItem = pMailItem;
            _email = pEmail;
        }

        /// <summary>
        /// Attach the specified files - each file to attach is replaced with a surrogate file.  A surrogate file has a ".mailexpress" extension appended,
        /// and most importantly, the contents of the file contains the full path to the original file.  This allows for future processing to handle replacing
        /// the surrogate attachment with a replacement attachment of the original file.  Skipping this step would result in the actual mailexpress URL being
        /// attached to an email, which is also done, but is accomplished under a different file name (the name of the original file with ".mailexpress.mailexpress"
        /// appended.  Cursory analysis of the functionality would suggest that this technique (i.e. doubling up the attachments - one for the mailexpress attachment) and
        /// the other for the attachment which will be replaced by the mailexpress attachment (or the original attachment if the mail was not uploaded) is a hack to
        /// preserve capability that MailExpress was prepared to support.  Additional details can be found in the SurrogateAttachmentReplacementManager class.
        /// </summary>
        /// <param name="pFilePaths">A list of files to attach</param>
        public void AttachFiles(IEnumerable<string> pFilePaths)
        {
            //To avoid naming collisions ensure we place the to be attached file in a temp dir
            //This avoids the case where a temp file already has the same name as one that we
            //want to attach
            var tmpFolderPath = IOUtils.CreateTempFolder();

            foreach (var filePath in pFilePaths)
            {
                AttachFile(filePath, tmpFolderPath);
            }

            // The folder is deleted recursively once all surrogates are attached. If AttachFile
            // throws, the folder is left behind.
            Directory.Delete(tmpFolderPath, true);
        }

        /// <summary>
        /// Attach the specified files - each file to attach is replaced with a surrogate file.  A surrogate file has a ".mailexpress" extension appended,
        /// and most importantly, the contents of the file contains the full path to the original file.  This allows for future processing to handle replacing
        /// the surrogate attachment with a replacement attachment of the original file.  Skipping this step would result in the actual mailexpress URL being
        /// attached to an email, which is also done, but is accomplished under a different file name (the name of the original file with ".mailexpress.mailexpress"
        /// appended.  Cursory analysis of the functionality would suggest that this technique (i.e. doubling up the attachments - one for the mailexpress attachment) and
        /// the other for the attachment which will be replaced by the mailexpress attachment (or the original attachment if the mail was not uploaded) is a hack to
        /// preserve capability that MailExpress was prepared to support.  Additional details can be found in the SurrogateAttachmentReplacementManager class.
        /// </summary>
        public string AttachSecureFile(string subject, MemoryStream ms)
        {
            //To avoid naming collisions ensure we place the to be attached file in a temp dir
            //This avoids the case where a temp file already has the same name as one that we
            //want to attach
            var tmpFolderPath = IOUtils.CreateTempFolder();
            // GetPathInFolder throws ArgumentException when the subject resolves outside the temp
            // folder, for example a subject containing "..\".
            var securePath = GetPathInFolder(tmpFolderPath, subject + MESM_FILE_EXT);

            using (FileStream file = new FileStream(securePath, FileMode.Create, FileAccess.Write))
            {
                // WriteTo copies the whole buffer regardless of the stream's current Position.
                ms.WriteTo(file);
                file.Close();
                // The surrogate created here holds securePath, a file inside tmpFolderPath.
                AttachFile(securePath, tmpFolderPath);
            }
            Logger.Log.Info(string.Format("Secure Package Folder (SurrogateAttachments.cs) - Temp Directory: {0}", tmpFolderPath));
            // The folder is not deleted here because the surrogate points at the .mesm file inside
            // it. The caller receives the folder path.
            return tmpFolderPath;
        }

        /// <summary>
        /// Restore the original attachments for each attachment which was deemed as requiring replacement.  As explained in the AttachFiles method documentation, attachments
        /// which are meant to be replaced by uploaded files from the Gallerel server are replaced with surrogate files.  This method removes those surrogate files and adds
        /// the original which were deemed as requiring replacement - i.e. these files were supposed to be replaced by mailexpress attachments upon being uploaded to the Gallerel
        /// server.
        /// </summary>
        public void Restore()
        {
            var tmpFolderPath = IOUtils.CreateTempFolder();
            // Surrogates are gathered into a list first, so deleting them during the loop does not
            // disturb iteration over the live collection.
            var surrogateList = GetSurrogateList();
            var alias = new Alias();

            foreach (
                var attachment in surrogateList.ComLinq<Outlook.Attachment>())
            {
                // The alias is used as the temp file name, so two surrogates with the same display
                // name cannot overwrite each other on disk.
                RestoreAttachment(attachment, tmpFolderPath, alias.Next());
            }

            // Removes the saved surrogate copies. The restored originals were read from the paths
            // stored in the surrogates.
            Directory.Delete(tmpFolderPath, true);
        }

        /// <summary>
        /// Determine if any attachments are surrogates.  As explained in the AttachFiles method documentation, attachments
        /// which are meant to be replaced by uploaded files from the Gallerel server are replaced with surrogate files.  This method will inspect
        /// all attachments to determine if any of them are surrogates - a file with the ".mailexpress" extension which may contain the path to an
        /// attachment which was meant to be uploaded (and if not, replaced with the original attachment which was held in abeyance when it was swapped
        /// out with a surrogate) or the surrogate may come from the draft mail having attachments which were converted to surrogates in preparation for
        /// being uploaded to an Gallerel server (or simulated upload to a Secure Pass deployment).
        /// </summary>
        /// <returns><code>true</code> if any attachments are surrogates; <code>false</code> otherwise.</returns>
        public bool HasSurrogate()
        {
            // Returns at the first surrogate found; an empty collection gives false.
            foreach (var attachment in _mailItem.Attachments.ComLinq<Outlook.Attachment>())
            {
                if (IsSurrogate(attachment))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Determine if an attachment is a surrogate.  As explained in the AttachFiles method documentation, attachments
        /// which are meant to be replaced by uploaded files from the Gallerel server are replaced with surrogate files.  This method will inspect
        /// the attachment to determine if it is a surrogates - a file with the ".mailexpress" extension which may contain the path to an
        /// attachment which was meant to be uploaded (and if not, replaced with the original attachment which was held in abeyance when it was swapped
        /// out with a surrogate) or the surrogate may come from the draft mail having an attachments which was converted to surrogates in preparation for
        /// being uploaded to an Gallerel server (or simulated upload to a Secure Pass deployment).
        /// </summary>
        /// <param name="pAttachment">The attachment to test whether it is a surrogate</param>
        /// <returns><code>true</code> if the attachment is a surrogate; <code>false</code> otherwise.</returns>
        public bool IsSurrogate(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            return HasSuffix(pAttachment);
        }

        /// <summary>
        /// Determine if an attachment is a surrogate based on its suffix alone.  As explained in the AttachFiles method documentation, attachments
        /// which are meant to be replaced by uploaded files from the Gallerel server are replaced with surrogate files.  This method will inspect
        /// the attachment to determine if it is a surrogates - a file with the ".mailexpress" extension.  A case of this can come from an already
        /// sent mail item otherwise being used as a template for new mail item (i.e. we cannot assume it is a true surrogate since surrogates are transient.
        /// This occurs if from an already sent mail item we simply right click an appropriate message and select "Resend This Item".
        /// </summary>
        /// <param name="pAttachment">The attachment to test whether it is a surrogate</param>
        /// <returns><code>true</code> if the attachment is a surrogate; <code>false</code> otherwise.</returns>
        public bool HasSuffix(Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            // EndsWith(string) is case-sensitive, so a name ending in ".MAILEXPRESS" is not
            // treated as a surrogate.
            return pAttachment.DisplayName.EndsWith(Suffix);
        }

        /// <summary>
        /// Removes the surrogate suffix from a surrogate attachment in order to obtain the display name of the original attachment
        /// </summary>
        /// <param name="pDisplayName">In:  Display name with the surrogate attachment suffix.<br/><br/>Out:  The original attachment display name.</param>
        public void RevertDisplayName(ref string pDisplayName)
        {
            // Only the last suffix is removed, so "a.txt.mailexpress.mailexpress" becomes
            // "a.txt.mailexpress".
            if (pDisplayName.EndsWith(Suffix))
            {
                int lastIndex = pDisplayName.LastIndexOf(Suffix);
                if (lastIndex >= 0)
                {
                    pDisplayName = pDisplayName.Remove(lastIndex);
                }
            }
        }

        /// <summary>
        /// Determine if an attachment is a surrogate.  As explained in the AttachFiles method documentation, attachments
        /// which are meant to be replaced by uploaded files from the Gallerel server are replaced with surrogate files.  This method will
        /// extract the path information from the surrogate attachment to a file.
        /// </summary>
        /// <param name="pFileInfo">The surrogate</param>
        /// <returns>The path from the surrogate</returns>
        public static string GetSurrogatePath(FileInfo pFileInfo)
        {
            // UTF-16 must match the encoding AttachFile uses to write surrogates. Those files have
            // no byte order mark, so the encoding is given explicitly.
            var enc = new UnicodeEncoding();

            if (pFileInfo.Exists)
            {
                using (var sr = new StreamReader(pFileInfo.FullName, enc))
                {
                    // Only the first line is read, and it is trimmed. AttachFile writes the path
                    // with no line break.
                    return sr.ReadLine().Trim();
                }
            }
            // Null means the saved surrogate file does not exist.
            return null;
        }

        /// <summary>
        /// Get the path from a surrogate.  This is the path of the attachment which was deemed as meant to be uploaded
        /// to the Gallerel server (or simulated upload to a Secure Pass deployment.
        /// </summary>
        /// <param name="pAttachment">The surrogate from which the uploaded file path is extracted.</param>
        public static string GetSurrogatePath(Outlook.Attachment pAttachment)
        {
            var tmpFolderPath = IOUtils.CreateTempFolder();
            var tempAlias = new Alias();
            // A fresh Alias always yields "00000001", which is unique within this new temp folder.
            var fileInfo = SaveSurrogateToTempFolder(pAttachment, tmpFolderPath, tempAlias.Next());

            var result = GetSurrogatePath(fileInfo);

            // The temp folder is removed before returning; only the extracted path string
            // survives.
            Directory.Delete(tmpFolderPath, true);

            return result;
        }

        /// <summary>
        /// Remove a property from an attachment
        /// </summary>
        /// <param name="pPropertySchemaName">The schema name of the property to remove</param>
        public void RemoveProperty(string pPropertySchemaName)
        {
            using (var attachments = _mailItem.Attachments.WithComCleanup())
            {
                foreach (var attachment in attachments.Resource.ComLinq<Attachment>())
                {
                    // RemovePropertyFromAttachment touches surrogates only. Other attachments are
                    // passed through unchanged.
                    RemovePropertyFromAttachment(attachment, pPropertySchemaName);
                }
            }
        }
        /// <summary>
        /// Attach the specified file.  The file is actually replaced with a surrogate file.  A surrogate file has a ".mailexpress" extension appended,
        /// and most importantly, the contents of the file contains the full path to the original file.  This allows for future processing to handle replacing
        /// the surrogate attachment with a replacement attachment of the original file.  Skipping this step would result in the actual mailexpress URL being
        /// attached to an email, which is also done, but is accomplished under a different file name (the name of the original file with ".mailexpress.mailexpress"
        /// appended.  Cursory analysis of the functionality would suggest that this technique (i.e. doubling up the attachments - one for the mailexpress attachment) and
        /// the other for the attachment which will be replaced by the mailexpress attachment (or the original attachment if the mail was not uploaded) is a hack to
        /// preserve capability that MailExpress was prepared to support.  Additional details can be found in the SurrogateAttachmentReplacementManager class for information
        /// concerning this topic.
        /// </summary>
        /// <param name="pFilePath">The path to file which is to be attached.</param>
        /// <param name="pTmpFolderPath">Temporary folder access to issue surrogtate file modifications against (i.e. we won't alter original files)</param>
        private void AttachFile(string pFilePath, string pTmpFolderPath)
        {
            // UTF-16 here must match the encoding GetSurrogatePath reads with.
            var enc = new UnicodeEncoding();
            var fileInfo = new FileInfo(pFilePath);

            // For example "report.pdf" becomes "report.pdf.mailexpress".
            var fileName = Path.GetFileName(pFilePath) + Suffix;
            var tmpPath = Path.Combine(pTmpFolderPath, fileName);

            // A name that is too long only produces a message to the user. Nothing is written or
            // attached, and the caller is not told.
            if (IsValidAttachmentNameLength(fileName))
            {
                using (var fs = File.Create(tmpPath))
                {
                    // The surrogate's whole content is the original full path, with no line break.
                    fs.Write(enc.GetBytes(pFilePath), 0, enc.GetByteCount(pFilePath));
                }

                using (var attachments = _mailItem.Attachments.WithComCleanup())
                {
                    // Add copies the surrogate file into the item, which is why the temp folder
                    // can be deleted afterwards.
                    AttachFileHelper(attachments.Resource, fileInfo, tmpPath);
                }
            }
        }

        /// <summary>
        /// Add a property to a given attachment for a given set of property definitions and their given values.  This is a helper 
        /// method so that adding a property is abstracted away from the task of posting the actual mailexpress file
        /// the mailexpress mail item.
        /// </summary>
        /// <param name="pAttachments">The attachments on which the property is to be assigned the given value</param>
        /// <param name="pOriginalFile">The file information object for the original file</param>
        /// <param name="pTmpPath">The path of the temp file (surrogate) for the original file - i.e. this surrogate file will say what the original file is.</param>
        private void AttachFileHelper(Outlook.Attachments pAttachments, FileInfo pOriginalFile, string pTmpPath)
        {
            using(var attachment = pAttachments.Add(pTmpPath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup())
            {
                // The factory may return null. The surrogate is then attached without a timestamp
                // property.
                IPropertyAccessor propAccessor = EntityFactory.PropertyAccessor();

                if (propAccessor != null)
                {
                    // The value stored is the decimal tick count of LastWriteTime, as read from
                    // FileInfo.
                    long utcTicks = pOriginalFile.LastWriteTime.Ticks;
                    propAccessor.SetProperty(attachment.Resource, LastModifiedPropertySchemaName,
                                             utcTicks.ToString());
                }
            }
        }

        private void RestoreAttachment(Outlook.Attachment pAttachment, string pTempFolderPath, string pAlias)
        {
            var fileInfo = SaveSurrogateToTempFolder(pAttachment, pTempFolderPath, pAlias);
            var path = GetSurrogatePath(fileInfo);
            using (var attachments = _mailItem.Attachments.WithComCleanup())
            {
                // The original is added before the surrogate is deleted, so a failure in Add
                // leaves the surrogate in place.
                using(attachments.Resource.Add(path, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup()){}
            }
            pAttachment.Delete();
        }

        private static string GetPathInFolder(string pFolderPath, string pFileName)
        {
            // The trailing separator stops "C:\tmp\a" from accepting "C:\tmp\ab\x" in the prefix
            // test below.
            var folder = Path.GetFullPath(pFolderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(folder, pFileName));
            // Comparison ignores case because Windows paths do.
            if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must resolve to a location inside the folder.", "pFileName");
            }
            return path;
        }

        private static FileInfo SaveSurrogateToTempFolder(Outlook.Attachment pAttachment, string pTmpFolderPath, string pTempFileName)
        {
            var path = Path.Combine(pTmpFolderPath, pTempFileName);
            pAttachment.SaveAsFile(path);

            //Return the path to the file which contains our mailexpress URL (encrypt attachment file),
            return new FileInfo(path);
        }

        private void RemovePropertyFromAttachment(Attachment pAttachment, string pPropertySchemaName)
        {
            // Only surrogate attachments have the property removed.
            if (IsSurrogate(pAttachment))
            {
                IPropertyAccessor propAccessor = EntityFactory.PropertyAccessor();
                if (propAccessor != null)
                {
                    propAccessor.RemoveProperty(pAttachment, pPropertySchemaName);
                }
            }
        }

        private bool IsValidAttachmentNameLength(string pAttachmentName)
        {
            var tempFolderPathLength = IOUtils.GetMaxTempFolderPathLength();
            // With MaxPath 260 and a temp path length of 100, the limit is 260 - 100 - 12 - 1 =
            // 147 characters, since ".mailexpress" has 12 characters.
            var maxAttachmentLength = IOUtils.MaxPath - tempFolderPathLength - Suffix.Length - 1;

            try
            {
                if (pAttachmentName.EndsWith(Suffix))
                {
                    // Replace removes every occurrence of the suffix, not only the trailing one.
                    pAttachmentName = pAttachmentName.Replace(Suffix, string.Empty);
                }

                if (pAttachmentName.Length > maxAttachmentLength)
                {
                    GUI.OutlookMessageBox.ShowModal(string.Format(Resources.Entity.SurrogateAttachments.AttachmentNameTooLongMessage, maxAttachmentLength),
                                                        Resources.Entity.SurrogateAttachments.AttachmentNameTooLongCaption,
                                                        System.Windows.Forms.MessageBoxButtons.OK,
                                                        System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            catch (Exception exc)
            {
                // After an error the name is accepted as valid.
                Logger.Log.Error("Validating attachment name length", exc);
            }
            return true;
        }

        private List<Outlook.Attachment> GetSurrogateList()
        {
            var surrogateList = new List<Outlook.Attachment>();
            
            // Outlook collections are indexed from 1 to Count.
            for(var i = 1; i <= _mailItem.Attachments.Count; i++)
            {
                var attachment = _mailItem.Attachments[i]; 
                if(attachment.DisplayName.EndsWith(Suffix))
                {
                    surrogateList.Add(attachment);
                }             
            }

            return surrogateList;
        }
    }
}
