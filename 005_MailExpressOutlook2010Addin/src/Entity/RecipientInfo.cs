/*
 * Reads a recipient's display name and SMTP address from an Outlook AddressEntry. Exchange user
 * entries are resolved through their ExchangeUser's primary SMTP address, and any other entry type
 * is read through the parent Recipient's PropertyAccessor using the property name in
 * PR_SMTP_ADDRESS. A failure to read the display name falls back to an empty string, while a
 * failure to read the address surfaces as a MemberAccessException.
 */
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using System;
using SharedAddin.Log;

namespace MailExpressOutlook2010Addin.Entity
{
    internal class RecipientInfo : SharedAddin.Entity.IRecipientInfo
    {
        /// <summary>
        /// This is the property name passed to PropertyAccessor.GetProperty; the result is cast
        /// with "as string", so a non-string value becomes null and is then rejected as empty.
        /// </summary>
        private const string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        #region IRecipientInfo Members

        /// <summary>
        /// Never throws: any failure reading Name is logged at Info level and the empty string is
        /// returned.
        /// </summary>
        public string GetDisplayName(AddressEntry pAddressEntry)
        {
            string displayName = string.Empty;

            try
            {
                displayName = pAddressEntry.Name;

                Logger.Log.Info(string.Format("Obtained recipient's display name \"{0}\"", displayName));
            }
            catch (Exception pException)
            {
                Logger.Log.Info("Obtaining recipient's display name", pException);
            }

            return displayName;
        }

        /// <summary>
        /// Every exception from the helper, including its own empty-address MemberAccessException,
        /// is replaced by a new MemberAccessException whose message carries the display name, which
        /// may itself be empty if that lookup also failed.
        /// </summary>
        public string GetEmailAddress(AddressEntry pAddressEntry)
        {
            try
            {
                return GetEmailAddressHelper(pAddressEntry);
            }
            catch (Exception pException)
            {
                string displayName = GetDisplayName(pAddressEntry);

                Logger.Log.Error(string.Format("Obtaining email address of recipient with display name \"{0}\"", displayName), pException);

                throw new System.MemberAccessException(string.Format(Resources.Entity.RecipientInfo.UnableToGetEmailAddress, displayName));
            }
        }

        #endregion IRecipientInfo Members

        #region RecipientInfo Members

        private string GetEmailAddressHelper(AddressEntry pAddressEntry)
        {
            OlAddressEntryUserType addressEntryUserType = pAddressEntry.AddressEntryUserType;
            //OlAddressEntryUserType.olExchangeDistributionListAddressEntry - no need to handle explicitly - handled by PR_SMTP_ADDRESS
            string emailAddress = null;

            if (addressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                addressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
            {
                using (var exchangeUser = pAddressEntry.GetExchangeUser().WithComCleanup())
                    if (exchangeUser.Resource != null) // Issue was encounter here where exchangeUser was functionally null (would return null even if the above condition was met).
                        emailAddress = exchangeUser.Resource.PrimarySmtpAddress;
            }
            else
            {
                // Assumes the entry's Parent is a Recipient; if it is not, the cast throws and
                // GetEmailAddress reports the address as unreadable.
                using (var recipient = ((Recipient)pAddressEntry.Parent).WithComCleanup())
                    emailAddress = recipient.Resource.PropertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
            }

            // This check is also reached with null when the Exchange user could not be obtained,
            // so both branches end in the same exception.
            if (string.IsNullOrEmpty(emailAddress))
                throw new System.MemberAccessException(Resources.Entity.RecipientInfo.EmailAddressNullOrEmpty);

            Logger.Log.Info(string.Format("Obtained recipient's email address \"{0}\"", emailAddress));
            return emailAddress;
        }

        #endregion RecipientInfo Members
    }
}
