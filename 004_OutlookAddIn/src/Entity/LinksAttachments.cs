/*
 * Builds an HTML file named Package_{ID}.html from the package's links template. It writes the
 * file into the package folder in UTF-8 and attaches it to the mail item by value. The template
 * text comes from ReplaceTemplateVariables applied to the mail body. IsLinksAttachment recognises
 * such files by name, so the attachment persisters can skip them. SetAttachments must be called
 * before Attach, because the mail is reached through that reference.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;

namespace OutlookAddIn.Entity {
    public class LinksAttachments : ILinksAttachments {
        /// <summary>
        /// Used both to build the file name from the package ID and, with ".{40}" in place of the
        /// ID, as a regex for recognising the name.
        /// </summary>
        private const string LINKS_ATTACHMENT_PATTERN = "Package_{0}.html";

        private readonly IServerPolicy _serverPolicy;
        /// <summary>
        /// Not readonly. It is assigned by SetAttachments after construction, and Attach reads
        /// Email through it.
        /// </summary>
        private IAttachments _attachments;
        private readonly object _missing = Type.Missing;


        public LinksAttachments (IServerPolicy pServerPolicy) {
            _serverPolicy = pServerPolicy;
        }

        public void SetAttachments (IAttachments pAttachments) {
            _attachments = pAttachments;
        }
        
        public void Attach (IPackage pPackage, string pEmailAddress, bool pSentItem) {

            string newEmailMessage = string.Empty;
            string attachmentFilePath = string.Empty;

            // Packages with a null or empty Files array get no links attachment.
            if (pPackage.Files != null && pPackage.Files.Length > 0) {

                newEmailMessage = _attachments.Email.Body.ReplaceTemplateVariables (pPackage, pPackage.LinksAttachmentTemplate, pEmailAddress, pSentItem, true);
                
                // Any failure while writing or attaching is logged and swallowed, so Attach never
                // throws from this block.
                try {
                    Persist (pPackage, newEmailMessage, out attachmentFilePath);
                    using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Attachments> attachments = _attachments.Email.MailItem.Attachments.WithComCleanup ()) {
                        // The Attachment returned by Add is wrapped only so that it is released
                        // straight away.
                        using (attachments.Resource.Add (attachmentFilePath, OlAttachmentType.olByValue, _missing, _missing).WithComCleanup ()) {
                        }
                    }
                }
                catch (Exception ex) {
                    Logger.Log.Error ("Attaching links attachment", ex);
                }
            }
        }

        public bool IsLinksAttachment (string pFileName) {
            // The match is unanchored. Any name containing "Package_", then 40 characters, then
            // one more character, then "html" counts as a links file.
            Regex r = new Regex (string.Format (LINKS_ATTACHMENT_PATTERN, ".{40}"));
            return r.IsMatch (pFileName);
        }

        /// <summary>
        /// pPath is set even when the package folder does not exist. In that case no file is
        /// written.
        /// </summary>
        private void Persist (IPackage pPackage, string pAttachmentContents, out string pPath) {
            DirectoryInfo directory = pPackage.GetFolder ();
            string name = GetName (pPackage);
            UTF8Encoding enc = new UTF8Encoding ();
            pPath = Path.Combine (directory.FullName, name);
            if (directory.Exists) {
                using (FileStream fs = File.Create (pPath)) {
                    // The bytes are written without a byte-order mark. GetByteCount returns the
                    // same length as the array that GetBytes produces.
                    fs.Write (enc.GetBytes (pAttachmentContents), 0, enc.GetByteCount (pAttachmentContents));
                }
            }
        }

        /// <summary>
        /// For example, an ID of "abc" gives the name "Package_abc.html".
        /// </summary>
        private string GetName (IPackage pPackage) {
            return string.Format (LINKS_ATTACHMENT_PATTERN, pPackage.ID);
        }
    }
}
