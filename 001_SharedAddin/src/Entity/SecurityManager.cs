namespace SharedAddin.Entity
{
    #region Namespace Imports

    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Extensions;
    using GUI;
    using GUI.Forms;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Processors;
    using Resources;
    using Settings;
    using Log;
    using SecurityManagerResources = SharedAddin.Resources.Entity.SecurityManager;

    #endregion

    /// <summary>
    /// This class represents the secure manager.
    /// </summary>
    public class SecurityManager
    {
        /// <summary>
        /// This is the MAPI property tag of the security flags.
        /// </summary>
        private const string PR_SECURITY_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x6E010003";

        /// <summary>
        /// Email is encrypted
        /// </summary>
        private const int ENCRYPTED = 1;

        /// <summary>
        /// Email is signed
        /// </summary>
        private const int SIGNED  = 2;

        /// <summary>
        /// A reference to the IPropertyAccessor object.
        /// </summary>
        private readonly IPropertyAccessor _propertyAccessor;

        /// <summary>
        /// Indicates whether the older version of Outlook supports information rights management.
        /// </summary>
        private bool _irmSupported;

        /// <summary>
        /// Indicates whether the older version of Outlook supports information rights management was has been detected.
        /// </summary>
        private bool _detectedIrmSupport;

        /// <summary>
        /// This is the constructor for this class.
        /// </summary>
        public SecurityManager()
        {
            // The accessor may come back null; IsSignedOrEncryptedEmail then treats every email as
            // neither signed nor encrypted.
            _propertyAccessor = EntityFactory.PropertyAccessor();
        }

        /// <summary>
        /// This method returns true if the older version of Outlook supports information rights management.
        /// </summary>
        /// <param name="pEmail">This is the email to add information rights mangagement to.</param>
        /// <returns>True if the older version of Outlook supports information rights management.</returns>
        public virtual bool IrmSupported(Email pEmail)
        {
            // The probe result is cached for the lifetime of this instance, so only the first
            // email passed in decides whether rights management is supported.
            if (!_detectedIrmSupport)
            {
                // Support is assumed until reading Permission throws; only a COMException clears
                // it, and any other exception escapes to the caller without setting the cached
                // flag.
                _irmSupported = true;

                try
                {
                    // reading the permission fails if information rights management is unsupported
                    MailItem mailItem = pEmail.MailItem;
                    // The value read here is discarded. Reading the property is the test, because
                    // the read throws when rights management is unavailable.
                    OlPermission permission = mailItem.Permission;
                }
                catch (COMException caughtException)
                {
                    _irmSupported = false;
                    Logger.Log.Debug("IRM is unsupported", caughtException);
                }

                _detectedIrmSupport = true;
            }

            return _irmSupported;
        }

        /// <summary>
        /// This method returns true if the email has a supported information rights management permission set.
        /// </summary>
        /// <param name="pEmail">This is the email to add information rights mangagement to.</param>
        /// <returns>True if the email has a supported information rights management permission set.</returns>
        public virtual bool IsSupportedIrmPermission(Email pEmail)
        {
            MailItem mailItem = pEmail.MailItem;
            // Only a template-based permission counts as unsupported; every other value, including
            // unrestricted, returns true.
            return mailItem.Permission != OlPermission.olPermissionTemplate;
        }

        /// <summary>
        /// This method revokes an information rights management permission.
        /// </summary>
        /// <param name="pEmail">This is the email to add information rights mangagement to.</param>
        public virtual void RevokeIrmPermission(Email pEmail)
        {
            try
            {
                MailItem mailItem = pEmail.MailItem;
                // Nothing is stored for an unrestricted email, so RestoreIrmPermission later finds
                // no property and does not change it.
                if (mailItem.Permission != OlPermission.olUnrestricted)
                {
                    // store the current irm permission
                    pEmail.Properties.CreateProperty(Properties.IrmPermission, mailItem.Permission.ToString());

                    Logger.Log.Info(
                        string.Format(
                            "Revoking information rights management permission setting \"{0}\" for email with subject \"{1}\"",
                            mailItem.Permission.ToString(),
                            mailItem.Subject));

                    // remove the irm
                    mailItem.Permission = OlPermission.olUnrestricted;
                }
            }
            catch (System.Exception caughtException)
            {
                // Failures are logged and swallowed, so the email may still carry its original
                // permission after this call returns.
                Logger.Log.Error(
                    string.Format(
                        "Revoking information rights management permissions for email with subject \"{0}\"",
                        pEmail.MailItem.Subject),
                    caughtException);
            }
        }

        /// <summary>
        /// This method restores an information rights management permission.
        /// </summary>
        /// <param name="pEmail">This is the email to add information rights mangagement to.</param>
        public virtual void RestoreIrmPermission(Email pEmail)
        {
            try
            {
                // Without a saved property this is a no-op, which makes a restore without a
                // matching revoke harmless.
                if (pEmail.Properties.HasProperty(Properties.IrmPermission))
                {
                    OlPermission restricted;
                    string irmPermission = pEmail.Properties.GetPropertyValue(Properties.IrmPermission);
                    Logger.Log.Info(string.Format("Setting information rights management permission setting to \"{0}\"", irmPermission));
                    // Enum.Parse expects the name written by RevokeIrmPermission. An unparsable
                    // value throws, the catch logs it, and the saved property is kept because
                    // removal comes after the assignment.
                    restricted = (OlPermission)Enum.Parse(typeof(OlPermission), irmPermission);
                    pEmail.MailItem.Permission = restricted;
                    pEmail.Properties.RemoveProperty(Properties.IrmPermission);
                }
            }
            catch (System.Exception caughtException)
            {
                Logger.Log.Error(
                    string.Format(
                        "Restoring information rights management permissions for email with subject \"{0}\"",
                        pEmail.MailItem.Subject),
                    caughtException);
            }
        }

        /// <summary>
        /// This method handles an unsupported information rights management permission.
        /// </summary>
        /// <param name="pEmail">This is the email to add information rights mangagement to.</param>
        /// <param name="pPreprocessor">This is the preprocessor that is handling the email.</param>
        /// <param name="pPackageSettings">These are the package settings.</param>
        /// <param name="pCancel">This indicates whether the send operation should be cancelled.</param>
        public void HandleUnsupportedPermission(
            Email pEmail,
            Preprocessor pPreprocessor,
            PackageSettings pPackageSettings,
            ref bool pCancel)
        {
            // Account invitations always cancel the send. Any other email may go out unchanged,
            // depending on the user's answer.
            if (pPackageSettings.AccountInvitation)
            {
                this.HandleAccountInvitation(ref pCancel);
            }
            else
            {
                this.HandleNonAccountInvitation(pEmail, pPreprocessor, ref pCancel);
            }
        }

        /// <summary>
        /// This method determines if an email is either signed or encrypted.
        /// </summary>
        /// <param name="pEmail">This is the email to search.</param>
        /// <returns>True if the email is either signed or encrypted, false otherwise.</returns>
        public bool IsSignedOrEncryptedEmail(Email pEmail)
        {
            bool isSigned = false;
            bool isEncrypted = false;

            if (_propertyAccessor != null)
            {
                // Reading PR_SECURITY_FLAGS returns a boxed value that is parsed through ToString.
                // A missing or non-numeric value leaves both flags false.
                object optionalFlags = _propertyAccessor.GetProperty(pEmail.MailItem, PR_SECURITY_FLAGS);

                long flag = 0;
                if ((optionalFlags != null) &&
                    long.TryParse(optionalFlags.ToString(), out flag))
                {
                    // The two low bits are independent flags; for example 3 means signed and
                    // encrypted, 2 signed only, 1 encrypted only.
                    isSigned = (flag & SIGNED) == SIGNED;
                    isEncrypted = (flag & ENCRYPTED) == ENCRYPTED;
                }
            }

            if (isSigned)
            {
                return true;
            }
            else
            {
                return isEncrypted;
            }
        }

        #region Private Methods

        /// <summary>
        /// This method handles an  information rights management permission unsupported for an account invitation.  This is an account
        /// invitation.  The permission is not supported and account creation will not be supported.  The email will be cancelled
        /// and the recipient notified.
        /// </summary>
        /// <param name="pCancel">This indicates whether the send operation should be cancelled.</param>
        private void HandleAccountInvitation(ref bool pCancel)
        {
            // The modal dialog blocks until the user dismisses it, and the send is always
            // cancelled afterwards whatever button is pressed.
            OutlookMessageBox.ShowModal(SecurityManagerResources.SendingInviteUnsupportedMessage, SecurityManagerResources.UnsupportedIrmPermissionCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            pCancel = true;
        }

        /// <summary>
        /// This method handles an  information rights management permission unsupported for a non-account invitation.
        /// </summary>
        /// <param name="pEmail">This is the email to add information rights mangagement to.</param>
        /// <param name="pPreprocessor">This is the preprocessor that is handling the email.</param>
        /// <param name="pCancel">This indicates whether the send operation should be cancelled.</param>
        private void HandleNonAccountInvitation(
            Email pEmail,
            Preprocessor pPreprocessor,
            ref bool pCancel)
        {
            AddinSettings settings = AddinSettings.Instance;

            // local variables
            bool promptWhenIrmPermUnsupported = false;
            // send starts as true, so with no prompt, either because prompting is off or there are
            // no attachments, the email is sent unchanged.
            DialogResult result;
            bool send = true;

            // get the setting to determine whether to prompt
            lock (settings)
            {
                promptWhenIrmPermUnsupported = settings.PromptWhenIrmPermUnsupported;
            }

            // if there are any attachments
            int numberOfAttachments = 0;
            // The Attachments collection is released right after counting so the COM reference is
            // not held while the dialog is open.
            using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.Attachments> attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                numberOfAttachments = attachments.Resource.Count;
            }

            if (promptWhenIrmPermUnsupported &&
                numberOfAttachments > 0)
            {
                MessageBoxYesNoCheck messageBox = new MessageBoxYesNoCheck(
                    SecurityManagerResources.UnsupportedIrmPermissionCaption,
                    SecurityManagerResources.UnsupportedIrmPermissionMessage,
                    true);

                result = messageBox.Show();
                // Only Yes sends. No and Cancel both cancel the send, but only Yes or No updates
                // the ask-again setting.
                send = result == DialogResult.Yes;

                // if the no or yes button was clicked
                if (result != DialogResult.Cancel)
                {
                    // update the setting
                    lock (settings)
                    {
                        // The checkbox state is saved immediately, so a later email with the same
                        // issue respects it without prompting.
                        settings.PromptWhenIrmPermUnsupported = messageBox.AskAgain();
                        settings.SaveXmlDestinedSettings();
                    }
                }
            }

            if (send)
            {
                Logger.Log.Info(
                    string.Format(
                        "The email with subject \"{0}\" has an unsupported information rights management permission applied to it.  The email will be ignored.",
                        pEmail.MailItem.Subject));

                // send the email as is - restore attachments if renamed
                pPreprocessor.RestoreAttachments(pEmail.MailItem, pEmail, null);
            }
            else
            {
                // cancel the email
                pCancel = true;
            }
        }

        #endregion
    }
}
