namespace SharedAddin.Entity
{
    #region Namespace Imports

    using System;
    using Extensions;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Redemption;
    using Resources;
    using Log;
    using RecipientInfoResources = SharedAddin.Resources.Entity.RecipientInfo;

    #endregion

    /// <summary>
    /// This class represents the recipient information.
    /// </summary>
    internal class RecipientInfo : IRecipientInfo
    {
        /// <summary>
        /// This method gets the recipient's display name.
        /// </summary>
        /// <param name="pAddressEntry">This is the Outlook address entry.</param>
        /// <returns>The display name of the recipient.</returns>
        public string GetDisplayName(AddressEntry pAddressEntry)
        {
            // On failure an empty string is returned instead of an exception, so callers cannot
            // tell a failed read from an empty name.
            string displayName = string.Empty;

            try
            {
                displayName = pAddressEntry.Name;
                Logger.Log.Info(string.Format("Obtained recipient's display name \"{0}\"", displayName));
            }
            catch (System.Exception caughtException)
            {
                Logger.Log.Error("Obtaining recipient's display name", caughtException);
            }

            return displayName;
        }

        /// <summary>
        /// This method gets the recipient's email address.
        /// </summary>
        /// <param name="pAddressEntry">This is the Outlook address entry.</param>
        /// <returns>The email address of the recipient.</returns>
        public string GetEmailAddress(AddressEntry pAddressEntry)
        {
            string name = string.Empty;

            try
            {
                // The Redemption session reuses Outlook's MAPI session instead of logging on
                // again; both wrappers release their objects when the block ends.
                using (ComObjectWrapper<RDOSession> rdoWrapper = RedemptionLoader.new_RDOSession().WithComCleanup())
                using (ComObjectWrapper<NameSpace> sessionWrapper = SharedAddin.Addin.Application.Session.WithComCleanup())
                {
                    rdoWrapper.Resource.MAPIOBJECT = sessionWrapper.Resource.MAPIOBJECT;
                    name = this.GetEmailAddressHelper(pAddressEntry, rdoWrapper.Resource);
                }
            }
            catch (System.Exception caughtException)
            {
                // Every failure, including an empty address, is rethrown as MemberAccessException
                // with a message that carries the display name.
                var fullName = this.GetDisplayName(pAddressEntry);
                Logger.Log.Error(string.Format("Obtaining email address of recipient with display name \"{0}\"", fullName), caughtException);
                throw new MemberAccessException(string.Format(RecipientInfoResources.UnableToGetEmailAddress, fullName));
            }

            return name;
        }

        /// <summary>
        /// This is a helper method that retrieves the correct SMTP address - sometime the address will have a SMTP
        /// other time it will have an Exchange dn.
        /// </summary>
        /// <param name="pAddressEntry">This is the address entry.</param>
        /// <param name="pRdoSession">This is the redemption session.</param>
        /// <returns>The SMTP address from the passed in parameters.</returns>
        private string GetEmailAddressHelper(AddressEntry pAddressEntry, RDOSession pRdoSession)
        {
            using (ComObjectWrapper<SafeCurrentUser> mapiAppWrapper = RedemptionLoader.new_SafeCurrentUser().WithComCleanup())
            {
                string primitiveName = string.Empty;
                // When the entry's address matches the current user's, the SMTP address is read
                // from the current user object instead of looking the entry up by ID.
                if (mapiAppWrapper.Resource.Address.Equals(pAddressEntry.Address))
                {
                    primitiveName = mapiAppWrapper.Resource.SMTPAddress;
                }
                else
                {
                    // Other recipients are resolved by entry ID through Redemption, which returns
                    // the SMTP address for both SMTP and Exchange entries.
                    using (ComObjectWrapper<RDOAddressEntry> entryWrapper = pRdoSession.GetAddressEntryFromID(pAddressEntry.ID).WithComCleanup())
                    {
                        primitiveName = entryWrapper.Resource.SMTPAddress;
                    }
                }

                // An empty result is treated as a failure, so callers never receive an empty
                // address.
                if (string.IsNullOrEmpty(primitiveName))
                {
                    throw new MemberAccessException(RecipientInfoResources.EmailAddressNullOrEmpty);
                }

                Logger.Log.Info(string.Format("Obtained recipient's email address \"{0}\"", primitiveName));
                return primitiveName;
            }
        }
    }
}
