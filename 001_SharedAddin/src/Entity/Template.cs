namespace SharedAddin.Entity
{
    /// <summary>
    /// This class represents the template.
    /// </summary>
    internal class Template
    {
        #region Private Properties

        /// <summary>
        /// This is the invite message template variable.
        /// </summary>
        private const string INVITE_MESSAGE_VAR = "${InviteMessageTemplate}";

        /// <summary>
        /// This is the account invite link variable.
        /// </summary>
        private const string ACCOUNT_INVITE_LINK_VAR = "${InvitePageLink}";

        /// <summary>
        /// This is the recipient template variable.
        /// </summary>
        private const string RECIPIENT_HEADER_VAR = "${RecipientHeader}";

        /// <summary>
        /// This is the reply-all link variable.
        /// </summary>
        private const string REPLY_ALL_LINK_VAR = "${ReplyAllPageLink}";

        /// <summary>
        /// This is the reply link variable.
        /// </summary>
        private const string REPLY_LINK_VAR = "${ReplyPageLink}";

        /// <summary>
        /// This is the pickup page link variable.
        /// </summary>
        private const string PICKUP_PAGE_LINK_VAR = "${PickupPageLink}";

        /// <summary>
        /// This is the file link variable.
        /// </summary>
        private const string FILE_LINK_VAR = "${FileLink.x}";

        /// <summary>
        /// This is the mail item.
        /// </summary>
        private readonly Microsoft.Office.Interop.Outlook.MailItem _mailItem;

        /// <summary>
        /// This is a collection of outlook recipients.
        /// </summary>
        private readonly Recipients _recipients;
        #endregion

        /// <summary>
        /// This is the constructor for this class.
        /// </summary>
        /// <param name="pMailItem">This is the mail item.</param>
        /// <param name="pRecipients">This is the recipients.</param>
        public Template(Microsoft.Office.Interop.Outlook.MailItem pMailItem, Recipients pRecipients)
        {
            // Both values are stored and not used by the methods shown.
            _mailItem = pMailItem;
            _recipients = pRecipients;
        }

        /// <summary>
        /// This file replaces the template variables with their actual link values.
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pTemplate">the template.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pSentItem">This indicates whether this is a sent item or a draft item.</param>
        /// <returns>The converted template, where the template variables are replaced with their actual links.</returns>
        public string ReplaceTemplateVariables(Package pPackage, string pTemplate, int pRecipientIndex, bool pSentItem)
        {
            // The order of replacement matters: the invite message is substituted before the
            // invite link, so a link placeholder that appears inside that message also gets filled
            // in.
            this.ReplacePackageLinkVariable(pPackage, pRecipientIndex, ref pTemplate);
            this.ReplaceFileLinkVariable(pPackage, pRecipientIndex, ref pTemplate);
            this.ReplaceReplyLinkVariable(pPackage, pRecipientIndex, ref pTemplate);
            this.ReplaceReplyAllLinkVariable(pPackage, pRecipientIndex, ref pTemplate);
            this.ReplaceAccountInviteLinkVariable(pPackage, pRecipientIndex, pSentItem, ref pTemplate);
            this.ReplaceAccountHeaderVariable(pPackage, pRecipientIndex, pSentItem, ref pTemplate);

            return pTemplate;
        }

        #region Private Methods

        /// <summary>
        /// This method replaces the account invite link in the template.
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pSentItem">This indicates whether this is a sent item or a draft item.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplaceAccountInviteLinkVariable(Package pPackage, int pRecipientIndex, bool pSentItem, ref string pTemplate)
        {
            // Each optional link group is only substituted when its URL list exists; otherwise its
            // placeholders stay in the template.
            if (pPackage.AccountInviteUrls != null)
            {
                string url = pPackage.GetAccountInviteUrl(pRecipientIndex);
                string message = pPackage.SendersInviteMessage;

                // Drafts receive the per-recipient message, while sent items keep the sender's
                // message.
                if (!pSentItem)
                {
                    message = pPackage.GetAccountSpecificMessage(pRecipientIndex, pPackage.AccountInviteMessages);
                }

                this.ReplaceTemplateVariable(INVITE_MESSAGE_VAR, message, ref pTemplate);
                this.ReplaceTemplateVariable(ACCOUNT_INVITE_LINK_VAR, url, ref pTemplate);
            }
        }

        /// <summary>
        /// This method replaces the recipient header message in the template.
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pSentItem">This indicates whether this is a sent item or a draft item.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplaceAccountHeaderVariable(Package pPackage, int pRecipientIndex, bool pSentItem, ref string pTemplate)
        {
            string message = pPackage.SendersHeaderMessage;

            if (!pSentItem)
            {
                message = pPackage.GetAccountSpecificMessage(pRecipientIndex, pPackage.AccountHeaderMessages);
            }

            this.ReplaceTemplateVariable(RECIPIENT_HEADER_VAR, message, ref pTemplate);
        }

        /// <summary>
        /// This method replaces the reply-all link in the template if any file besides send-only recipients are sent.
        /// href="${ReplyAllPageLink}"
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplaceReplyAllLinkVariable(Package pPackage, int pRecipientIndex, ref string pTemplate)
        {
            if (pPackage.ReplyAllURLs != null)
            {
                string url = pPackage.GetReplyAllUrl(pRecipientIndex);
                this.ReplaceTemplateVariable(REPLY_ALL_LINK_VAR, url, ref pTemplate);
            }
        }

        /// <summary>
        /// This method replaces the send only link in the template if the recipient requested a send-only recipient.
        /// href="${ReplyPageLink}"
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplaceReplyLinkVariable(Package pPackage, int pRecipientIndex, ref string pTemplate)
        {
            if (pPackage.ReplyURLs != null)
            {
                string url = pPackage.GetReplyUrl(pRecipientIndex);
                this.ReplaceTemplateVariable(REPLY_LINK_VAR, url, ref pTemplate);
            }
        }

        /// <summary>
        /// This method replaces the package variable link with the URL.
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplacePackageLinkVariable(Package pPackage, int pRecipientIndex, ref string pTemplate)
        {
            string url = pPackage.GetDownloadUrl(pRecipientIndex);
            this.ReplaceTemplateVariable(PICKUP_PAGE_LINK_VAR, url, ref pTemplate);
        }

        /// <summary>
        /// This method replaces the file variable link with the URL.
        /// </summary>
        /// <param name="pPackage">This is the package metadata.</param>
        /// <param name="pRecipientIndex">This is the recipient index.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplaceFileLinkVariable(Package pPackage, int pRecipientIndex, ref string pTemplate)
        {
            // replace all the file link variables
            if (pPackage.Files != null)
            {
                // Placeholders are numbered from zero by file index; for example the third file
                // fills "${FileLink.2}".
                for (int fileCounter = 0; fileCounter < pPackage.Files.Length; fileCounter++)
                {
                    // generate the variable for each file
                    string tempString = FILE_LINK_VAR.Replace("x", fileCounter.ToString());

                    // get the corresponding file link
                    string tempReplaceString = pPackage.GetFileDownloadUrl(fileCounter, pRecipientIndex);
                    this.ReplaceTemplateVariable(tempString, tempReplaceString, ref pTemplate);
                }
            }
        }

        /// <summary>
        /// This method replaces a variable in the heml template with its corresponding value.
        /// </summary>
        /// <param name="pVariable">This is the variable to replace.</param>
        /// <param name="pValue">This is the value to replace the variable with.</param>
        /// <param name="pTemplate">This is the template.</param>
        private void ReplaceTemplateVariable(string pVariable, string pValue, ref string pTemplate)
        {
            // A null value leaves the placeholder in the template as it stands.
            if (pValue != null)
            {
                // Replace already swaps every occurrence, so a single pass is enough. If the
                // value itself contains the placeholder, that copy is left as it stands.
                if (pTemplate.IndexOf(pVariable) >= 0)
                {
                    pTemplate = pTemplate.Replace(pVariable, pValue);
                }
            }
        }
        #endregion
    }
}
