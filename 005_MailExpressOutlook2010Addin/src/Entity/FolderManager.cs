/*
 * Locates Outlook default folders, and a matching email, across the session's accounts, but only
 * for Exchange and POP3 accounts. Each public method opens the session's Accounts collection and
 * walks the accounts in order. For each account, a helper opens the account's delivery store and
 * its default folder of the requested kind. The lookups by store ID stop at the first folder whose
 * StoreID equals the given one, while GetAllFoldersOfType collects one folder per distinct
 * delivery store. The session, the accounts and the stores are held in WithComCleanup wrappers
 * that are disposed when each using block ends, but folders handed back to callers are not
 * wrapped.
 */
using Microsoft.Office.Interop.Outlook;
using SharedAddin;
using SharedAddin.Extensions;
using SharedAddin.Log;
using System;
using System.Collections.Generic;

namespace MailExpressOutlook2010Addin.Entity
{
    internal partial class FolderManager : SharedAddin.Entity.IFolderManager
    {
        #region IFolderManager Members

        /// <summary>
        /// Returns true when a supported account's delivery store has a default folder of the
        /// requested kind whose StoreID equals pStoreId and the search inside that folder succeeds;
        /// pMailItem is passed by ref down to that folder-level search.
        /// </summary>
        public bool GetCorrespondingEmailFromFolder(ref MailItem pMailItem, OlDefaultFolders pDefaultFolder, string pStoreId, string pPackageGuid)
        {
            using (var nameSpace = Addin.Application.Session.WithComCleanup())
            using (var accounts = nameSpace.Resource.Accounts.WithComCleanup())
                return GetCorrespondingEmailFromFolderHelper(ref pMailItem, pDefaultFolder, accounts.Resource, pStoreId, pPackageGuid);
        }
        
        public MAPIFolder GetFolderFromStore(OlDefaultFolders pDefaultFolder, string pStoreId)
        {
            using (var nameSpace = Addin.Application.Session.WithComCleanup())
            using (var accounts = nameSpace.Resource.Accounts.WithComCleanup())
            {
                Logger.Log.Debug(string.Format("GetFolderFromStore - {0} accounts were found", accounts.Resource.Count));
                // The first match wins: accounts are tried in collection order and the loop
                // returns as soon as a helper gives a folder in the requested store, so null means
                // no supported account had one.
                foreach (Account account in accounts.Resource.ComLinq<Account>())
                {
                    MAPIFolder folder;
                    if ((folder = GetFolderFromStoreHelper(pDefaultFolder, account, pStoreId)) != null)
                        return folder;
                }
                return null;
            }
        }

        public MAPIFolder[] GetAllFoldersOfType(OlDefaultFolders pDefaultFolder)
        {
            var possibleFolders = new List<MAPIFolder>();
            // Holds the store IDs already used, so accounts that deliver to the same store add
            // only one folder; for example, accounts A and B both on store S yield only A's
            // folder.
            var processedStoreIds = new List<string>();

            using (var nameSpace = Addin.Application.Session.WithComCleanup())
            using (var accounts = nameSpace.Resource.Accounts.WithComCleanup())
            {
                Logger.Log.Debug(string.Format("GetAllFoldersOfType - {0} accounts were found", accounts.Resource.Count));

                // Unlike the lookups by ID, each account is tried inside its own try block, so an
                // exception from one account is logged and the remaining accounts are still
                // scanned.
                foreach (Account account in accounts.Resource.ComLinq<Account>())
                {
                    try
                    {
                        if (IsSupportedAccountType(account.AccountType))
                            GetFolderOfTypeFromStore(pDefaultFolder, account, possibleFolders, processedStoreIds);
                    }
                    catch (Exception pException)
                    {
                        Logger.Log.Error("Exception occurred in GetAllFoldersOfType", pException);
                    }
                }

                return possibleFolders.ToArray();
            }
        }

        #endregion IFolderManager Members

        #region FolderManager Members

        private bool GetCorrespondingEmailFromFolderHelper(ref MailItem pMailItem, OlDefaultFolders pDefaultFolder, Accounts pAccounts, string pStoreId, string pPackageGuid)
        {
            Logger.Log.Debug(string.Format("GetCorrespondingEmailFromFolderHelper - {0} accounts were found", pAccounts.Count));

            // Accounts of other types are skipped without opening their stores, and the first
            // store that yields the email ends the loop with true.
            foreach (Account account in pAccounts.ComLinq<Account>())
            {
                if (IsSupportedAccountType(account.AccountType))
                {
                    Logger.Log.Debug(string.Format("GetCorrespondingEmailFromFolderHelper - delivery store obtained for account {0}", account.DisplayName));
                    using (var store = account.DeliveryStore.WithComCleanup())
                    {
                        if (GetEmailFromStore(ref pMailItem, store.Resource, pDefaultFolder, account, pStoreId, pPackageGuid))
                            return true;
                    }
                }
            }

            Logger.Log.Debug("GetCorrespondingEmailFromFolderHelper - email not obtained, returning false");
            return false;
        }

        private bool GetEmailFromStore(ref MailItem pMailItem, Store pStore, OlDefaultFolders pDefaultFolder,
            Account pAccount, string pStoreId, string pPackageGuid)
        {
            // A null delivery store is a normal miss: it is logged and answered with false, so the
            // caller moves on to the next account.
            if (pStore == null)
            {
                Logger.Log.Debug(string.Format("GetEmailFromStore - delivery store was null for account {0}", pAccount.DisplayName));
                return false;
            }

            using (var folder = pStore.GetDefaultFolder(pDefaultFolder).WithComCleanup())
            {
                if (folder.Resource != null)
                {
                    // The && short-circuits, so the folder is searched only when it sits in the
                    // requested store; a store-ID mismatch returns false without passing pMailItem
                    // on.
                    if (pStoreId == folder.Resource.StoreID && GetCorrespondingEmailFromFolder(ref pMailItem, pPackageGuid, folder.Resource))
                    {
                        Logger.Log.Debug(string.Format("GetEmailFromStore - email obtained, returning true"));
                        return true;
                    }
                }
                else
                    Logger.Log.Debug(string.Format("GetEmailFromStore - folder was null for account {0}", pAccount.DisplayName));
            }

            return false;
        }

        /// <summary>
        /// Resolves the store and folder the same way as GetEmailFromStore but returns the folder
        /// itself, outside any cleanup wrapper, so the caller receives the live folder object.
        /// </summary>
        private MAPIFolder GetFolderFromStoreHelper(OlDefaultFolders pDefaultFolder, Account pAccount, string pStoreId)
        {
            if (!IsSupportedAccountType(pAccount.AccountType))
                return null;

            using (var store = pAccount.DeliveryStore.WithComCleanup())
            {
                if (store.Resource == null)
                {
                    Logger.Log.Debug(string.Format("GetFolderFromStoreHelper - delivery store was null for account {0}", pAccount.DisplayName));
                    return null;
                }

                MAPIFolder folder = store.Resource.GetDefaultFolder(pDefaultFolder);

                if (folder != null)
                {
                    if (pStoreId == folder.StoreID)
                    {
                        Logger.Log.Debug(string.Format("GetFolderFromStoreHelper - folder obtained for account {0}", pAccount.DisplayName));
                        return folder;
                    }
                }
                else
                    Logger.Log.Debug(string.Format("GetFolderFromStoreHelper - folder for account {0} was null", pAccount.DisplayName));
            }

            return null;
        }

        /// <summary>
        /// Appends to the caller's two lists and keeps them in step: each folder added to pFolders
        /// has its store's ID added to pStoreIds at the same time.
        /// </summary>
        private void GetFolderOfTypeFromStore(OlDefaultFolders pDefaultFolder, Account pAccount, List<MAPIFolder> pFolders, List<string> pStoreIds)
        {
            using (var store = pAccount.DeliveryStore.WithComCleanup())
            {
                if (store.Resource == null)
                {
                    Logger.Log.Debug(string.Format("GetFolderOfTypeFromStore - delivery store was null for account {0}", pAccount.DisplayName));
                    return;
                }

                MAPIFolder folder = store.Resource.GetDefaultFolder(pDefaultFolder);

                if (folder != null)
                {
                    // The duplicate check uses the delivery store's ID, not the folder's, so the
                    // first account seen for a given store is the one whose folder is kept.
                    if (!pStoreIds.Contains(store.Resource.StoreID))
                    {
                        Logger.Log.Debug(string.Format("GetFolderOfTypeFromStore - adding folder {0} to collection for account {1}", folder.Name, pAccount.DisplayName));
                        pFolders.Add(folder);
                        pStoreIds.Add(store.Resource.StoreID);
                    }
                }
                else
                    Logger.Log.Debug(string.Format("GetFolderOfTypeFromStore - did not add folder to collection for account {0} because the folder was null", pAccount.DisplayName));
            }
        }

        /// <summary>
        /// Only Exchange and POP3 accounts count; any other OlAccountType, such as IMAP, is ignored
        /// by every lookup above.
        /// </summary>
        private bool IsSupportedAccountType(OlAccountType pAccountType)
        {
            return pAccountType == OlAccountType.olExchange || pAccountType == OlAccountType.olPop3;
        }

        #endregion FolderManager Members
    }
}
