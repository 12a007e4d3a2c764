using System;
using System.Threading;
using System.Timers;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Log;
using SharedAddin.Extensions;
using _MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using _NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;
using _Application = Microsoft.Office.Interop.Outlook.Application;

namespace SharedAddin.Entity
{
    /// <summary>
    ///     Manages the exchange connection state of Outlook
    /// </summary>
    public abstract class AbstractExchangeState : IDisposable
    {
        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        public AbstractExchangeState()
        {
            _application = Addin.Application;
            // The constructor already queries the session through the sync context, so the object
            // must be created where Addin.SyncContext is available.
            _connectedToExchange = IsPrimaryAccountConnectedToExchange();
        }

        #endregion

        #region Disposal

        public void Dispose()
        {
            if (_exchangeConnectionStateTimer != null)
            {
                _exchangeConnectionStateTimer.Dispose();
            }
        }

        #endregion

        #region Utility Methods

        public delegate void StateChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        ///     Invoked when the state changes.
        /// </summary>
        /// <param name="e">Arguments</param>
        protected virtual void OnStateChanged(EventArgs e)
        {
            if (StateChanged != null)
            {
                StateChanged(this, e);
            }
        }

        private void _exchangeConnectionStateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                bool bConnected = IsPrimaryAccountConnectedToExchange();

                if (_connectedToExchange != bConnected)
                {
                    _connectedToExchange = bConnected;
                    OnStateChanged(EventArgs.Empty);
                }
            }
            finally
            {
                // AutoReset is false, so the timer fires only once per start. Restarting it after the
                // check prevents overlapping polls when a check runs longer than the interval.
                _exchangeConnectionStateTimer.Start();
            }
        }

        #endregion

        #region Timer

        /// <summary>
        ///     Starts the state detection timer
        /// </summary>
        public void StartTimer()
        {
            // Calling StartTimer again replaces the previous timer without disposing it, and the
            // old timer keeps polling.
            _exchangeConnectionStateTimer = new WaitableTimer
            {
                Interval = EXCHANGE_CONNECTION_STATE_TIMER_INTERVAL,
                AutoReset = false,
                Enabled = false
            };

            _exchangeConnectionStateTimer.Elapsed += _exchangeConnectionStateTimer_Elapsed;
            _exchangeConnectionStateTimer.Start();
        }

        #endregion

        #region Is Connected

        public bool IsPrimaryAccountConnectedToExchange()
        {
            bool connected = false;

            // The Outlook object model is single threaded, so the query is marshalled to the
            // add-in's synchronization context. Send blocks until it finishes, which makes the
            // captured local safe to read afterwards.
            SendOrPostCallback callback = delegate
            {
                using (var nameSpaceWrapper = _application.Session.WithComCleanup())
                {
                    connected =
                        IsConnectedToExchange(nameSpaceWrapper.Resource.ExchangeConnectionMode,
                            nameSpaceWrapper.Resource);
                }
            };

            // The timer callback runs on a worker thread, so this call blocks that thread until
            // the UI thread processes the callback.
            Addin.SyncContext.Send(callback, null);

            return connected;
        }

        public bool IsConnectedToExchange(OlExchangeConnectionMode pExchangeConnectionMode, _NameSpace pSession)
        {
            bool connected = false;

            SendOrPostCallback callback = delegate
            {
                // Without Exchange, "connected" means the session is not in offline mode. Any
                // Exchange mode that is not listed, such as the offline or disconnected cached
                // modes, gives false.
                if (pExchangeConnectionMode == OlExchangeConnectionMode.olNoExchange)
                {
                    connected = !pSession.Offline;
                }
                else if ((pExchangeConnectionMode == OlExchangeConnectionMode.olCachedConnectedHeaders) ||
                         (pExchangeConnectionMode == OlExchangeConnectionMode.olCachedConnectedDrizzle) ||
                         (pExchangeConnectionMode == OlExchangeConnectionMode.olCachedConnectedFull) ||
                         (pExchangeConnectionMode == OlExchangeConnectionMode.olOnline))
                {
                    connected = true;
                }
            };

            Addin.SyncContext.Send(callback, null);

            return connected;
        }

        /// <summary>
        ///     Method to check whether this Outlook instance is connected to Exchange.
        /// </summary>
        /// <param name="pStoreID">Unique identifier for the Outlook store</param>
        /// <returns>Boolean indicating whether the email store is currently connected to Exchange or not</returns>
        public abstract bool IsConnectedToExchange(string pStoreID);

        #endregion

        #region Event Members

        public event StateChangedEventHandler StateChanged;

        #endregion

        #region Data Members

        /// <summary>
        /// The lock guards only the getter; the timer callback writes _connectedToExchange without
        /// taking it.
        /// </summary>
        private readonly object _padlock = new object();

        /// <summary>
        ///     Boolean indicating whether Outlook is connected to Exchange, this is based on the Primary Account
        /// </summary>
        private bool _connectedToExchange;

        /// <summary>
        ///     The Outlook application object
        /// </summary>
        private readonly _Application _application;

        /// <summary>
        ///     Timer used to check the state of whether Outlook is connected to Exchange
        /// </summary>
        private WaitableTimer _exchangeConnectionStateTimer;

        /// <summary>
        ///     CheckExchangeConnectionStateTimer interval
        /// </summary>
        private const int EXCHANGE_CONNECTION_STATE_TIMER_INTERVAL = 10000;

        #endregion

        #region Properties

        public bool ConnectedToExchange
        {
            get
            {
                lock (_padlock)
                {
                    return _connectedToExchange;
                }
            }
        }

        #endregion
    }

    /// <summary>
    ///     Check whether the Primary Outlook account is connected to Exchange
    /// </summary>
    internal sealed class ExchangeState : AbstractExchangeState
    {
        #region Exchange State

        /// <summary>
        ///     The store is ignored and the connection state of the Primary Account is returned.
        /// </summary>
        /// <param name="pStoreID">Unique identifier for the Outlook store</param>
        /// <returns>Boolean indicating whether the email store is currently connected to Exchange or not</returns>
        public override bool IsConnectedToExchange(string pStoreID)
        {
            return IsPrimaryAccountConnectedToExchange();
        }

        #endregion
    }
}
