using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using System;
using System.Runtime.InteropServices;
using SharedAddin.Log;

namespace MailExpressOutlook2010Addin.Entity
{
    /// <summary>
    /// Resolves the sender's name and address from the account whose delivery store holds the
    /// message's folder.
    /// </summary>
    internal class Sender : SharedAddin.Entity.Sender
    {
        // Prevent parent's default ctor from being used.
        public Sender(MailItem pMailItem, SharedAddin.Entity.Email pEmail)
            : base(pMailItem, pEmail) { }

        #region Sender Members

        /// <summary>
        /// Never throws; an empty string is returned when the account info cannot be read.
        /// </summary>
        public override string GetDisplayName()
        {
            string displayName = string.Empty;
            string emailAddress = string.Empty;

            try
            {
                GetAccountInfo(ref displayName, ref emailAddress);

                Logger.Log.Info(string.Format("Obtained sender's display name \"{0}\"", displayName));
            }
            catch (Exception pException)
            {
                Logger.Log.Error("Obtaining the sender's display name", pException);
            }

            return displayName;
        }

        /// <summary>
        /// Unlike GetDisplayName this always throws MemberAccessException on failure, including
        /// when no matching account leaves the address empty.
        /// </summary>
        public override string GetEmailAddress()
        {
            string displayName = string.Empty;
            string emailAddress = string.Empty;

            try
            {
                GetAccountInfo(ref displayName, ref emailAddress);

                if (string.IsNullOrEmpty(emailAddress))
                    throw new MemberAccessException(Resources.Entity.Sender.EmailAddressNullOrEmpty);

                Logger.Log.Info(string.Format("Obtained sender's email address \"{0}\"", emailAddress));
            }
            catch (Exception pException)
            {
                Logger.Log.Error("Obtaining the sender's email address", pException);
                throw new MemberAccessException(Resources.Entity.Sender.UnableToGetEmailAddress);
            }

            return emailAddress;
        }
        #endregion Sender Members

        #region Sender Members

        // Attempt to following is to get the user's (supported) display name and email address.
        //
        // If the email store associated with the email (not necessarily the current
        // user's email account) is connected to an Exchange Server.
        // If it is, and the user associated with the account has a valid name, then uses
        // that as the display name.
        // If it is not, uses the account's display name - this corresponds to the
        // account's name in the "Data Files" dialog - click File | Account Settings |
        // Change Folder.
        //
        // For the account's SMTP address, we use the account's SMTP address.
        //
        // The email address returned should match that at which the sender is notified of the
        // transfer of a secure email.
        private void GetAccountInfo(ref string pDisplayName, ref string pEmailAddress)
        {
            // Both the account and the parent folder are COM objects released when the block ends.
            using (var account = GetAccountAssociatedWithEmailStore().WithComCleanup())
            using (var folder = ((MAPIFolder)_mailItem.Parent).WithComCleanup())
                GetAccountInfoHelper(account.Resource, folder.Resource, ref pDisplayName, ref pEmailAddress);
        }

        /// <summary>
        /// When pAccount is null both ref values keep their incoming values, which are empty
        /// strings from the callers.
        /// </summary>
        private void GetAccountInfoHelper(Account pAccount, MAPIFolder pFolder, ref string pDisplayName, ref string pEmailAddress)
        {
            var exchangeState = new ExchangeState();
            bool connectedToExchange = exchangeState.IsConnectedToExchange(pFolder.StoreID);

            if (pAccount != null)
            {
                pEmailAddress = pAccount.SmtpAddress;

                // The Exchange user's name is used only when connected to Exchange and the name is
                // non-empty; otherwise the account display name is used.
                if (connectedToExchange && pAccount.CurrentUser != null && !string.IsNullOrEmpty(pAccount.CurrentUser.Name))
                    pDisplayName = pAccount.CurrentUser.Name;
                else
                    pDisplayName = pAccount.DisplayName;
            }
        }

        private Account GetAccountAssociatedWithEmailStore()
        {
            using (var nameSpace = _mailItem.Application.Session.WithComCleanup())
            using (var folder = ((MAPIFolder)_mailItem.Parent).WithComCleanup())
            using (var accounts = nameSpace.Resource.Accounts.WithComCleanup())
                return GetAccountAssociatedWithEmailStoreHelper(accounts.Resource, folder.Resource);
        }

        /// <summary>
        /// Returns the first account whose delivery store ID equals the folder's store ID, or null.
        /// Non-matching accounts are released at once; the returned one is left to the caller.
        /// </summary>
        private Account GetAccountAssociatedWithEmailStoreHelper(Accounts pAccounts, MAPIFolder pFolder)
        {
            // COM collections are 1-based
            for (int i = 1; i <= pAccounts.Count; i++)
            {
                Account account = pAccounts[i];
                using (var deliveryStore = account.DeliveryStore.WithComCleanup())
                    if (deliveryStore.Resource.StoreID.Equals(pFolder.StoreID))
                        return account;
                account.ReleaseComObject();
            }
            return null;
        }

        #endregion Sender Members
    }
}
