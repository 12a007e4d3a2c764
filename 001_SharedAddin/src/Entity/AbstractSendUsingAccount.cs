using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using _Application = Microsoft.Office.Interop.Outlook.Application;
using _MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using _MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using Redemption;

namespace SharedAddin.Entity
{
    /// <summary>
    ///     Obtains the display name associated with the primary account for sending the message with package url attachments.
    ///     <para />
    ///     For Outlook 2007: There is no concept of a sending account in Beta 1 so simply return the message store display
    ///     name.
    ///     <para />
    ///     For Outlook 2010 and higher: Return the display name of the sending account. This is identified as either the
    ///     account selected by the user within the ribbon or the account which the message was created.
    /// </summary>
    public abstract class AbstractSendUsingAccount
    {
        #region Constructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        /// <param name="pMailItem">MailItem object</param>
        public AbstractSendUsingAccount(_MailItem pMailItem)
        {
            _application = Addin.Application;
            _mailItem = pMailItem;
        }

        #endregion

        #region Get Methods

        /// <summary>
        ///     Get the account type associated with the user selected <see cref="_MailItem" /> sending account.
        /// </summary>
        /// <returns>A string containing the account type if found, otherwise null</returns>
        public abstract string GetAccountType();

        /// <summary>
        ///     Set the sending account of the <see cref="_MailItem" />
        /// </summary>
        public abstract void SetAccount();

        /// <summary>
        ///     Get the number of accounts configured within Outlook
        /// </summary>
        /// <returns>Integer containing the number of accounts if found, otherwise -1</returns>
        public abstract int GetNumberOfAccounts();

        /// <summary>
        ///     This method gets the account which is associated with the store on which the item resides.
        /// </summary>
        /// <param name="pDisplayName">Account display name</param>
        public void GetAccountInfoAssociatedWithStore(ref string pDisplayName)
        {
            // The Redemption session borrows the MAPI session Outlook already has open, so no
            // second logon or profile prompt is needed; both wrappers release their COM objects
            // when the block ends.
            using (var rdoSessionWrapper = RedemptionLoader.new_RDOSession().WithComCleanup())
            using (var nameSpaceWrapper = Addin.Application.Session.WithComCleanup())
            {
                // This assignment must come before any store lookup, because an RDO session
                // without a MAPI object cannot resolve a store ID.
                rdoSessionWrapper.Resource.MAPIOBJECT = nameSpaceWrapper.Resource.MAPIOBJECT;

                // The cast assumes the item's parent is a folder; the store ID read from it
                // identifies where the item resides, which may differ from the account chosen for
                // sending.
                using (var folderWrapper = ((_MAPIFolder)_mailItem.Parent).WithComCleanup())
                {
                    string storeId = folderWrapper.Resource.StoreID;

                    GetAccountInfoAssociatedWithStoreHelper(ref pDisplayName, rdoSessionWrapper.Resource, storeId);
                }
            }
        }

        /// <summary>
        ///     This method tries to get the store account associated with the store containing the sending item.
        /// </summary>
        /// <param name="pDisplayName">Account display name</param>
        /// <param name="pRdoSession">RDO session</param>
        /// <param name="pStoreId">Unique id of the store</param>
        private void GetAccountInfoAssociatedWithStoreHelper(ref string pDisplayName, RDOSession pRdoSession, string pStoreId)
        {
            // The wrapper itself is tested here, not the store it holds; a lookup failure for an
            // unknown store ID surfaces from GetStoreFromID rather than through this check.
            using (var rdoStoreWrapper = pRdoSession.GetStoreFromID(pStoreId).WithComCleanup())
            {
                if (rdoStoreWrapper != null)
                {
                    var rdoAccount = rdoStoreWrapper.Resource.StoreAccount;
                    if (rdoAccount != null)
                    {
                        using (var rdoAccountWrapper = rdoAccount.WithComCleanup())
                        {
                            // pDisplayName keeps the caller's value unless the store has an account,
                            // so callers should pass in their fallback name.
                            pDisplayName = rdoAccountWrapper.Resource.Name;
                        }
                    }
                }
            }
        }

        #endregion

        #region Data Members

        /// <summary>
        ///     The Outlook application object
        /// </summary>
        protected readonly _Application _application;

        /// <summary>
        ///     MailItem with which this class operates
        /// </summary>
        protected readonly _MailItem _mailItem;

        #endregion
    }
}
