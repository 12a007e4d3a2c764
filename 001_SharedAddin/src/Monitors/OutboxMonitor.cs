/*
 * Scans an Outlook outbox for mail carrying the process tag and hands each item to the
 * preprocessor, but only while the store is connected to Exchange. Scans start in two ways: the
 * base timer, and each item-add event. An item-add scan runs on a background thread and refreshes
 * the server policy first. A lock keeps scans from overlapping, and the item enumeration itself is
 * marshaled onto the add-in's synchronization context.
 */
#region

using System;
using log4net;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Processors;
using SharedAddin.Settings;
using SharedAddin.Util;

#endregion

namespace SharedAddin.Monitors
{
    /// <summary>
    /// Monitors outbox folders for items to processes
    /// </summary>
    public sealed class OutboxMonitor : AbstractMonitor
    {
        /// <summary>
        /// Poll period in milliseconds. The base timer restarts only after each poll returns, so a
        /// poll starts 15000 ms after the previous one ends.
        /// </summary>
        private const int OUTBOX_TIMER_INTERVAL = 15000;
        private readonly AbstractExchangeState _exchangeState;
        private readonly MAPIFolder _outboxFolder;
        private readonly Preprocessor _preprocessor;
        private readonly ServerPolicy _serverPolicy;
        private FindOutboxItemsDelegate _findOutboxItemsDelegate;

        private readonly object _padlock = new object();

        public OutboxMonitor(MAPIFolder pOutbox, Preprocessor pPreprocessor, AbstractExchangeState pExchangeState)
            : base(pOutbox, OUTBOX_TIMER_INTERVAL)
        {
            _serverPolicy = ServerPolicy.Instance;

            _exchangeState = pExchangeState;
            _preprocessor = pPreprocessor;
            _outboxFolder = pOutbox;

            _findOutboxItemsDelegate = FindOutboxItemsToProcess;
        }

        #region Overrides

        protected override void TimerElapsed()
        {
            FindOutboxItemsToProcess(false);
        }

        protected override void ItemAdd(object pItem)
        {
            // Delegate BeginInvoke runs the scan on a thread pool thread, so the Outlook event
            // handler returns immediately.
            _findOutboxItemsDelegate.BeginInvoke(true, null, null);
        }

        #endregion

        /// <summary>
        /// Retrieves the outbox items to process and hands
        /// them to the preprocessor while connected to Exchange
        /// </summary>
        /// <param name="pItemAdd">True when triggered by an item being added to the outbox</param>
        private void FindOutboxItemsToProcess(bool pItemAdd)
        {
            try
            {
                if (_exchangeState.IsConnectedToExchange(StoreID))
                {
                    // Serializes timer scans and item-add scans, which can run on different
                    // threads at the same time.
                    lock (_padlock)
                    {
                        GetItemsToProcess(pItemAdd);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and swallowed, so a failed scan does not reach the base timer
                // handler or the background thread.
                Logger.Log.Error("Processing outbox item", ex);
            }
        }

        private void GetItemsToProcess(bool pItemAdd)
        {
            if (pItemAdd)
                _serverPolicy.GetPolicyFromServer();

            // Send blocks until the helper finishes on the add-in's context, so the lock stays
            // held for the whole enumeration.
            Addin.SyncContext.Send(GetItemsToProcessHelper, null);
        }

        private void GetItemsToProcessHelper(object pState)
        {
            using (ComObjectWrapper<Items> outboxItems =
                Properties.GetItemsWithProperty(_outboxFolder, Properties.ProcessEmailTag).WithComCleanup())
            {
                // Outlook Items collections are indexed from 1 to Count inclusive.
                for (int i = 1; i <= outboxItems.Resource.Count; i++)
                {
                    // The as cast yields null for items that are not MailItem, and that null is
                    // passed to the preprocessor.
                    MailItem mailItem = outboxItems.Resource[i] as MailItem;

                    _preprocessor.InitiateProcessing(mailItem);
                }
            }
        }

        private delegate void FindOutboxItemsDelegate(bool pItemAdd);
    }
}
