using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Settings;
using Exception = System.Exception;

namespace SharedAddin.Entity
{
    /// <summary>
    /// Provide mail item editor functionality.  This includes handling mails which are being added, sent, etc.
    /// </summary>
    public class EmailEditor : IDisposable
    {
        private readonly bool _performUnsafeAttachmentCheck;
        private readonly AddinSettings _addinSettings;
        private readonly AddinState _addinState;
        private bool _exceededAttachmentLimit;
        private bool _inlineResponse;

        /// <summary>
        /// The underlying mail item to act on
        /// </summary>
        protected MailItem _mailItem;

        /// <summary>
        /// Email helper
        /// </summary>
        protected readonly Email _email;

        /// <summary>
        /// Provide mail item editor functionality.  This includes handling mails which are being added, sent, etc.
        /// </summary>
        /// <param name="pMailItem">Mail item to edit</param>
        /// <param name="pInlineResponse">Detect whether inline response updating should be performed</param>
        public EmailEditor(MailItem pMailItem, bool pInlineResponse)
        {
            _mailItem = pMailItem;
            _email = new Email(_mailItem);
            _addinSettings = AddinSettings.Instance;
            _addinState = AddinState.Instance;
            _inlineResponse = pInlineResponse;

            // Inline responses get no AttachmentAdd handler, so the unsafe check flag stays false
            // for them.
            if (pInlineResponse == false)
            {
                _performUnsafeAttachmentCheck = PerformUnsafeAttachmentCheck();
                _mailItem.AttachmentAdd += MailItem_AttachmentAdd;
            }
        }

        #region Unsafe Attachment handling
        /// <summary>
        /// Handler for when an attachment is added to a mail item being composed or edited.  Generally used for unsafe
        /// attachment and maximum attachment processing, but may have other uses (and attachments completely other than
        /// those where these aforementioned cases pertain).
        /// </summary>
        /// <param name="pAttachment">The attached attachment</param>
        private void MailItem_AttachmentAdd(Attachment pAttachment)
        {
            // The order matters. The count check, which may delete the attachment, runs only when
            // the add-in is enabled and the attachment is not a surrogate. The unsafe check runs
            // only when the count was not exceeded.
            if (!_addinState.IsDisabled() && !pAttachment.DisplayName.EndsWith(SurrogateAttachments.Suffix) && !ExceedsAttachmentCount(pAttachment) && _performUnsafeAttachmentCheck)
            {
                HandleUnsafeAttachment(pAttachment);
            }
            // The event's COM attachment is released on every path, including after Delete.
            if (Marshal.IsComObject(pAttachment)) Marshal.FinalReleaseComObject(pAttachment);
        }

        /// <summary>
        /// Not a typical handler function.  This method simply checks if the maximum attachment limit has
        /// been exceeded and will delete the given attachment presented as an argument - i.e. it calls the
        /// Delete() method on the attachment.  Additionally, upon deleting an over the limit attachment, it
        /// will give the user a notification message, once per mail item composed to indicate that the limit
        /// is exceeded and that they must reduce their attachment count.
        /// </summary>
        /// <param name="pAttachment">The attachment being evaluated</param>
        /// <returns><code>true</code> If the limit has been exceeded; <code>false</code> otherwise</returns>
        private bool ExceedsAttachmentCount(Attachment pAttachment)
        {
            using (var attachments = _mailItem.Attachments.WithComCleanup())
            {
                // The count already includes the new attachment. With a limit of 10, the 10th is
                // kept and the 11th is deleted.
                if (attachments.Resource.Count > AddinSettings.MaxAttachmentsPerEmail)
                {
                    // The message is shown only once per editor instance; every later excess
                    // attachment is deleted silently.
                    if (!_exceededAttachmentLimit)
                    {
                        GUI.OutlookMessageBox.ShowModal(Resources.GUI.InspectorButtons.MaxAttachmentsExceededMessage,
                            Resources.GUI.InspectorButtons.MaxAttachmentsExceededCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        _exceededAttachmentLimit = true;
                    }
                    pAttachment.Delete();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Handle unsafe attachments.  This method will search for and identify unsafe attachments, by extension,
        /// which exist on an attached attachment to a mail item being composed.  If an unsafe attachment is found,
        /// the user is warned that the attachment will be renamed when attached.  Renaming the attachment essentially
        /// fools Exchange into not detecting that an attachment is unsafe.  The current MailExpress secure pass extension
        /// ".mailexpress" is what is used to cause Exchange to consider the attachment as something other than what it
        /// truly is.  It is then renamed on the receiving side of the email.
        /// </summary>
        /// <param name="pAttachment">The attached attachment to determine whether it is safe for delivery.</param>
        private void HandleUnsafeAttachment(Attachment pAttachment)
        {
            var displayName = pAttachment.DisplayName;
            
            // Leave surrogates alone, their should be no surrogates in compose anyway
            if( !displayName.EndsWith(SurrogateAttachments.Suffix) &&
                _email.Attachments.IsUnsafeAttachment(pAttachment) )
            {
                // The mail is saved before the dialog opens.
                _email.Save();

                var message = string.Format(Resources.Entity.EmailEditor.RenamingUnsafeAttachmentMessage, pAttachment.DisplayName);
                // The extra prompt is appended only when the primary toolbar is configured to be
                // visible.
                if(PrimaryToolbarVisible())
                {
                    message = string.Format("{0} {1}", message, Resources.Entity.EmailEditor.AvoidRenamingUnsafeAttachmentsPrompt);
                }

                var result = GUI.OutlookMessageBox.ShowModal(message,
                    Resources.Entity.EmailEditor.RenamingUnsafeAttachmentCaption,
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                // OK renames the attachment. Cancel removes it entirely.
                if (result == DialogResult.OK)
                {
                    _email.Attachments.RenameUnsafeAttachment(pAttachment);
                }
                else
                {
                    pAttachment.Delete();
                }
            }
        }
        #endregion

        #region Send Using Account
        /// <summary>
        /// Set the SendUsingAccount property on the mail item being sent (i.e. the mail item in the sent folder).  This feature
        /// affords the ability to associate the email address from which this mail item was sent with the sent mail.  This is 
        /// important because by default, Outlook will send the item from the user's database in the format of an X.500 address.
        /// </summary>
        private void SetSendUsingAccountProperty()
        {
            try
            {
                AbstractSendUsingAccount sendUsingAccount = EntityFactory.SendUsingAccount(_mailItem);

                if (sendUsingAccount != null)
                {
                    sendUsingAccount.SetAccount();
                }
            }
            catch (Exception exc)
            {
                // Failures are logged at Info level and not rethrown.
                Logger.Log.Info("Setting SendUsingAccount property", exc);
            }
        }
        #endregion

        /// <summary>
        /// Determine whether the primary toolbar should be visible according to the configuration.
        /// </summary>
        private bool PrimaryToolbarVisible()
        {
            AddinSettings addinSettings = AddinSettings.Instance;
            // Settings are read under a lock on the shared singleton, as elsewhere.
            lock (addinSettings)
            {
                return addinSettings.PrimaryToolbarVisible;
            }
        }

        /// <summary>
        /// Determine if unsafe attachment check is enabled in the configuration.
        /// </summary>
        private bool PerformUnsafeAttachmentCheck()
        {
            lock (_addinSettings)
            {
                return _addinSettings.UnsafeAttachmentCheck;
            }
        }

        /// <summary>
        /// Release all underlying resources. 
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // Only the Email helper is released here.
            _email.Dispose();
        }
    }
}
