/*
 * Reads the current Outlook user's display name and SMTP address through Redemption's
 * SafeCurrentUser, with virtual methods that subclasses can override. A failure reading the name
 * is logged and yields an empty string. A failure reading the address, including an empty address,
 * is logged and rethrown as MemberAccessException.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Log;
using Redemption;
using Exception = System.Exception;

namespace SharedAddin.Entity
{
    public class Sender
    {
        protected readonly MailItem _mailItem;
        protected readonly Email _email;

        public Sender(MailItem pMailItem, Email pEmail)
        {
            _mailItem = pMailItem;
            _email = pEmail;
        }

        /// <summary>
        /// Returns an empty string instead of throwing when the current user cannot be read.
        /// </summary>
        public virtual string GetDisplayName()
        {
            string displayName = string.Empty;
            try
            {
                using (var currentUser = RedemptionLoader.new_SafeCurrentUser().WithComCleanup())
                {
                    displayName = currentUser.Resource.Name;
                    Logger.Log.Info(string.Format("Obtained sender's display name \"{0}\"", displayName));
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Obtaining the sender's display name", e);
            }
            return displayName;
        }

        public virtual string GetEmailAddress()
        {
            string emailAddress = string.Empty;
            try
            {
                using (var currentUser = RedemptionLoader.new_SafeCurrentUser().WithComCleanup())
                {
                    emailAddress = currentUser.Resource.SMTPAddress;
                    // The empty-address exception is thrown inside the try, so it is caught below;
                    // its message only reaches the log, and callers receive the
                    // UnableToGetEmailAddress message.
                    if (string.IsNullOrEmpty(emailAddress))
                    {
                        throw new System.MemberAccessException(SharedAddin.Resources.Entity.Sender.EmailAddressNullOrEmpty);
                    }
                    Logger.Log.Info(string.Format("Obtained sender's email address \"{0}\"", emailAddress));
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Obtaining the sender's email address", e);
                throw new System.MemberAccessException(SharedAddin.Resources.Entity.Sender.UnableToGetEmailAddress);
            }
            return emailAddress;
        }
    }
}
