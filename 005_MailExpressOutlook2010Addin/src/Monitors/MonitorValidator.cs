/*
 * Checks that every Exchange or POP3 account in the Outlook session has both an outbox monitor and
 * a sent item monitor watching its delivery store. ValidConfiguration walks the accounts, reads
 * each supported account's delivery store ID and looks it up by StoreID in the two monitor arrays
 * given to the constructor. The first account that is missing either monitor makes the whole
 * result false. Accounts of other types pass without checks, and any exception during the walk is
 * logged and also yields false.
 */
using Microsoft.Office.Interop.Outlook;
using SharedAddin;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Monitors;
using System;

namespace MailExpressOutlook2010Addin.Monitors
{
    public class MonitorValidator : IMonitorValidator
    {
        #region Data Members

        /// <summary>
        /// The arrays are kept as given; a null array counts as having no monitors, so any
        /// supported account then fails validation.
        /// </summary>
        private readonly OutboxMonitor[] _outboxMonitors;
        private readonly SentItemMonitor[] _sentItemMonitors;
        #endregion Data Members

        #region Ctors
        public MonitorValidator(OutboxMonitor[] pOutboxMonitors, SentItemMonitor[] pSentItemMonitors)
        {
            _outboxMonitors = pOutboxMonitors;
            _sentItemMonitors = pSentItemMonitors;
        }

        #endregion Ctors

        #region IMonitorValidator Members

        public bool ValidConfiguration()
        {
            try
            {
                using (var nameSpace = Addin.Application.Session.WithComCleanup())

                    return ValidateEachAccount(nameSpace.Resource);
            }
            catch (Exception pException)
            {
                Logger.Log.Error("Validating folder monitor configuration", pException);
                return false;
            }
        }

        #endregion IMonitorValidator Members

        #region MonitorValidator Members

        private bool ValidateEachAccount(NameSpace pSession)
        {
            using (var accounts = pSession.Accounts.WithComCleanup())
                foreach (Account account in accounts.Resource.ComLinq<Account>())
                    if (!ValidAccountConfiguration(account))
                        return false;

            return true;
        }

        private bool ValidAccountConfiguration(Account pAccount)
        {
            if (IsSupportedAccountType(pAccount.AccountType))
                using (var store = pAccount.DeliveryStore.WithComCleanup())

                    return MonitorsExistsForStore(pAccount, store.Resource);
            else
                return true;
        }

        private bool MonitorsExistsForStore(Account pAccount, Store pStore)
        {
            // If the delivery store is null, reading StoreID throws, and ValidConfiguration
            // returns false through its catch.
            string storeID = pStore.StoreID;

            // Both monitor kinds are required; for example, a store with an outbox monitor but no
            // sent item monitor is logged and fails validation.
            if (!MonitorExistsForStore(_outboxMonitors, storeID) ||
                !MonitorExistsForStore(_sentItemMonitors, storeID))
            {
                Logger.Log.Info(string.Format("Folder monitor missing for account, account display name {0}, type {1}", pAccount.DisplayName, pAccount.AccountType));
                return false;
            }

            return true;
        }

        private bool MonitorExistsForStore(AbstractMonitor[] pAbstractMonitors, string pStoreID)
        {
            if (pAbstractMonitors != null)
                foreach (AbstractMonitor abstractMonitor in pAbstractMonitors)
                    if (abstractMonitor.StoreID.Equals(pStoreID))
                        return true;

            return false;
        }

        private bool IsSupportedAccountType(OlAccountType pAccountType)
        {
            return pAccountType == OlAccountType.olExchange || pAccountType == OlAccountType.olPop3;
        }

        #endregion MonitorValidator Members
    }
}
