/*
 * Reads and rewrites the body of an Outlook mail item, and picks HTML or plain-text handling from
 * the item's BodyFormat; bodies in any other format are left unchanged. The inject helpers return
 * the new text and also write it straight back to the mail item. Template, built from the same
 * mail item and the email's recipients, fills in template variables before they are prepended.
 */
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Util;
using System;
namespace SharedAddin.Entity
{
    public class Body
    {
        readonly string PASSWORD_HEADER_TEXT = SharedAddin.Resources.Entity.Body.PasswordHeaderText;
        private const string EMPTY_HTML_BODY = "<html><body></body></html>";
        private const string DOUBLE_CARRIAGE_RETURN = "\r\n\r\n";
        private readonly MailItem _mailItem;
        private readonly Template _template;
        private readonly Email _email;

        public Body(MailItem pMailItem, Email pEmail)
        {
            _email = pEmail;
            _mailItem = pMailItem;
            _template = new Template(pMailItem, pEmail.Recipients);
        }

        public OlBodyFormat GetFormat()
        {
            return _mailItem.BodyFormat;
        }
        /// <summary>
        /// Uses HTMLBody by default and switches to the plain Body only for plain-text items.
        /// </summary>
        public string GetBody()
        {
            string body = _mailItem.HTMLBody;
            if (_mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                body = _mailItem.HTMLBody;
            }
            else if (_mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                body = _mailItem.Body;
            }
            return body;
        }

        /// <summary>
        /// Works on the item's current body and writes the result straight back to the item.
        /// </summary>
        public void AddHeaderToBody(string pHeader)
        {
            if (_mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                InjectHtmlTopOfBody(_mailItem.HTMLBody, pHeader);
            }
            else if (_mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                InjectTextTopOfBody(_mailItem.Body, pHeader);
            }
        }

        /// <summary>
        /// Starts from the body stored in the package rather than the item's current text, and
        /// prepends the filled-in template. When the item is a sent item and a download password is
        /// required, the password line is prepended to that result as well; each injection writes
        /// the item's body.
        /// </summary>
        public void AlterBody(Package pPackage, int pRecipientIndex, bool pSentItem)
        {
            string emailBody = pPackage.EmailBody;

            var body = ReplaceTemplateVariables(pPackage, pPackage.Template, pRecipientIndex, pSentItem);
            emailBody = InjectContentTopOfBody(emailBody, body);

            if (pSentItem && pPackage.Settings.RequirePasswordForDownload)
            {
                // The stored password is decrypted with Encryption.Unprotect and placed into the
                // resource text.
                var passwordText = string.Format(PASSWORD_HEADER_TEXT, Encryption.Unprotect(pPackage.Settings.PasswordForDownload));
                InjectContentTopOfBody(emailBody, passwordText);
            }
        }
        public string ReplaceTemplateVariables(Package pPackage, string pTemplate, int pRecipientIndex, bool pSentItem)
        {
            return _template.ReplaceTemplateVariables(pPackage, pTemplate, pRecipientIndex, pSentItem);
        }

        private string InjectContentTopOfBody(string pBody, string pContent)
        {
            if (_mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                return InjectHtmlTopOfBody(pBody, pContent);
            }
            else if (_mailItem.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                return InjectTextTopOfBody(pBody, pContent);
            }
            return pBody;
        }

        /// <summary>
        /// Inserts right after the '&gt;' of the first "&lt;body" tag, matched case-insensitively,
        /// and appends at the end when there is no such tag or its '&gt;' is the last character.
        /// For the empty skeleton, "&lt;body" is found at 6 and its '&gt;' at 11, so the content
        /// goes in at 12, inside the body.
        /// </summary>
        private string InjectHtmlTopOfBody(string pBody, string pHtml)
        {
            pBody = string.IsNullOrEmpty(pBody) ? EMPTY_HTML_BODY : pBody;

            int index = pBody.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            int insertBefore = pBody.Length;
            if (index >= 0)
            {
                index = pBody.IndexOf(">", index);
                if (index >= 0 && index < (pBody.Length - 1))
                {
                    insertBefore = index + 1;
                }
            }

            pBody = pBody.Insert(insertBefore, pHtml);
            _mailItem.HTMLBody = pBody;
            return pBody;
        }

        /// <summary>
        /// A non-empty body gets the text and a blank line in front of it; an empty or null body is
        /// replaced by the text alone.
        /// </summary>
        private string InjectTextTopOfBody(string pBody, string pText)
        {
            if (!string.IsNullOrEmpty(pBody))
            {
                pBody = pBody.Insert(0, pText + DOUBLE_CARRIAGE_RETURN);
            }
            else
            {
                pBody = pText;
            }
            
            _mailItem.Body = pBody;

            return pBody;
        }
    }
}
