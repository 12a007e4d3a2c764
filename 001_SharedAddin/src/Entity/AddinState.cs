/*
 * Holds the add-in's connection and policy state as one shared instance, and drives a one-shot
 * timer that pings the server. State and UnauthorizedState are read and written under a static
 * lock. Their setters raise StateChanged only when the new value differs from the old one, and
 * only after the lock is released. The timer first fires one second after StartTimer; each tick
 * calls PingServer, which checks the version and connects, then sets the next interval from the
 * resulting state.
 */
using System;
using System.Timers;
using SharedAddin.Log;
using SharedAddin.Services;

namespace SharedAddin.Entity
{
    public class AddinState : IDisposable
    {
        #region Fields
        
        /// <summary>
        /// Volatile so that the unlocked null check in Instance reads the latest published
        /// reference.
        /// </summary>
        private static volatile AddinState _instance;
        /// <summary>
        /// One static lock guards both singleton creation and every read and write of the state
        /// fields.
        /// </summary>
        private static Object _padlock = new Object();
        /// <summary>
        /// All three intervals are in milliseconds: 30000, 300000 and 1000.
        /// </summary>
        private const int SERVER_PING_TIMER_SHORT_INTERVAL = 30*1000;
        private const int SERVER_PING_TIMER_LONG_INTERVAL = 5*60*1000;
        private const int SERVER_PING_TIMER_INITIAL_INTERVAL = 1*1000;
        public delegate void StateChangedEventHandler(object sender, EventArgs e);    
        
        /// <summary>
        /// AutoReset is false, so the timer fires once per Start and every later tick needs an
        /// explicit restart.
        /// </summary>
        private readonly WaitableTimer _serverPingTimer;
        
        /// <summary>
        /// Null counts as its own value: the setter treats a change between null and any value as a
        /// state change.
        /// </summary>
        private UNAUTHORIZED_STATE? _unauthorizedState;
        /// <summary>
        /// Overwritten on every State assignment, even one that changes nothing, so it only ever
        /// holds the value before the latest assignment.
        /// </summary>
        private ADDIN_STATE _previousState;
        private ADDIN_STATE _addinState;
        /// <summary>
        /// Set on the first tick and never cleared. Until then, interval updates are skipped, so a
        /// ping made before the timer has fired leaves the one-second start interval alone.
        /// </summary>
        private bool _elapsed;

        #endregion

        #region Properties/Events
        
        public event StateChangedEventHandler StateChanged;

        public ADDIN_STATE State 
        { 
            get 
            { 
                // The local shadows the field so the value is copied while the lock is held.
                var _addinState = ADDIN_STATE.NONE;
                lock (_padlock)
                {
                    _addinState = this._addinState;
                }
                
                return _addinState;
            }

            set
            {
                var _stateChanged = false;
                
                lock (_padlock)
                {
                    _stateChanged = ValueChanged(this._addinState, value);
                    this._previousState = this._addinState;
                    this._addinState = value;
                }
                
                // Raised with null event args after the lock is released.
                if (_stateChanged) OnStateChanged(null); 
            }
        }
        
        public UNAUTHORIZED_STATE? UnauthorizedState 
        { 
            get 
            { 
                UNAUTHORIZED_STATE? _unauthorizedState;
                lock (_padlock)
                {
                    _unauthorizedState = this._unauthorizedState;
                }

                return _unauthorizedState;
            }

            set
            {
                var _stateChanged = false;
                
                lock (_padlock)
                {
                    // The nullable overload is used here, so a move from null to the enum's
                    // default value still counts as a change.
                    _stateChanged = ValueChanged(this._unauthorizedState, value);
                    this._unauthorizedState = value;
                }
                
                if (_stateChanged) OnStateChanged(null); 
            }
        }
        
        public static AddinState Instance 
        { 
            get 
            { 
                // Double-checked locking: the outer check avoids taking the lock once the instance
                // exists, and the inner check stops two racing threads from both constructing it.
                if(_instance == null) 
                {
                    lock (_padlock)
                    {
                        if (_instance == null) 
                        {
                            _instance = new AddinState();
                        }
                    }
                } 
                return _instance; 
            } 
        }

        #endregion

        #region Constructors
 
        private AddinState() 
        {
            // Starts disconnected with no policy. Flags are combined here, and ClientPolicy later
            // clears NO_POLICY on its own.
            _addinState = ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY;
            _previousState = ADDIN_STATE.DISCONNECTED | ADDIN_STATE.NO_POLICY;
            // Disabled until StartTimer is called. The first interval is one second, so the first
            // ping comes soon after start.
            _serverPingTimer = new WaitableTimer
                {
                    Enabled = false, 
                    AutoReset = false, 
                    Interval = SERVER_PING_TIMER_INITIAL_INTERVAL
                };
            _serverPingTimer.Elapsed += _serverPingTimer_Elapsed;
        }
        
        #endregion
        
        #region Handler's

        protected virtual void OnStateChanged(EventArgs e)
        {   
            if(StateChanged != null)
            {
                StateChanged(this, e);
            }
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Disposes only the timer. The static instance stays referenced afterwards.
        /// </summary>
        public void Dispose()
        {
            _serverPingTimer.Dispose();
        }

        #endregion
        #region Methods

        public void StartTimer()
        {
            // Locks the timer object itself, the same lock used by the tick handler and the
            // interval update.
            lock (_serverPingTimer)
            {
                _serverPingTimer.Start();    
            }    
        }
        
        public void UpdateTimerIntervalBasedOnCurrentState()
        {
            lock (_serverPingTimer)
            {
                // Does nothing before the first tick. Once the timer has fired, every ping
                // reschedules it.
                if (_elapsed)
                {
                    UpdateTimerInterval();
                }
            }
        }
        
        public ServiceResult PingServer()
        {
            var _methodInvoker = new ServiceMethodInvoker();
            var _result = new ServiceResult();
            var _bContinue = true;

            // The version is checked only while disconnected or after an earlier mismatch. When
            // the check reports a mismatch, the connect call is skipped and the version-check
            // result is returned.
            if (!IsConnected() || VersionMismatch()) 
            {
                _result = _methodInvoker.InvokeMethod(_methodInvoker.CheckVersionDelegate);
                _bContinue = !_result.IsVersionMismatch();
            }
            
            if (_bContinue)
            {                
                _result = _methodInvoker.InvokeMethod(_methodInvoker.ConnectDelegate);
            }
        
            // The result is used after the invoker is disposed, for logging and as the return
            // value.
            _methodInvoker.Dispose();
            Logger.Log.Debug($"Mail Express Server was pinged and received response {_result.GetDisplayStatus()}");

            // Resets the countdown to an interval that matches the state reached by this ping.
            UpdateTimerIntervalBasedOnCurrentState();
            
            return _result;
        }

        /// <summary>
        /// Any one of the DISABLED flags disables the add-in. Disconnected alone does not: mail
        /// sent while the server cannot be reached follows the server-unavailable behaviour.
        /// </summary>
        public bool IsDisabled()
        {
            return (State & ADDIN_STATE.DISABLED) > ADDIN_STATE.NONE;
        }
    
        public bool VersionMismatch()
        {            
            // True only when every bit of VERSION_MISMATCH is set.
            return (State & ADDIN_STATE.VERSION_MISMATCH) == ADDIN_STATE.VERSION_MISMATCH;
        }

        public bool IsConnected() 
        {            
            // Connected means the DISCONNECTED bits are not all set.
            return !((State & ADDIN_STATE.DISCONNECTED) == ADDIN_STATE.DISCONNECTED);
        }

        public bool WasDisconnected()
        {
            var _was = false;
            
            lock(_padlock)
            {
                _was = (_previousState & ADDIN_STATE.DISCONNECTED) == ADDIN_STATE.DISCONNECTED;
            }
          
            return _was;   
        }
  
        public bool Reconnected()
        {
            // True only until the next State assignment. Example: moving from
            // DISCONNECTED|NO_POLICY to NO_POLICY makes this true, but clearing NO_POLICY
            // afterwards makes the previous state connected, so it turns false.
            return WasDisconnected() && IsConnected();
        }
    
        #endregion

        #region Private helper methods

        private void UpdateTimerInterval()
        {
            // Stopping before setting the interval restarts the countdown from the new value.
            _serverPingTimer.Stop();
            // Example: connected and not disabled waits 300000 ms; disconnected or disabled
            // retries after 30000 ms.
            if (IsConnected() && !IsDisabled())
            {
                //measured in milliseconds
                //should be 5 minutes=300000
                _serverPingTimer.Interval = SERVER_PING_TIMER_LONG_INTERVAL; 
            }
            else
            {
                //should be 30 seconds=30000
                _serverPingTimer.Interval = SERVER_PING_TIMER_SHORT_INTERVAL; 
            }

            _serverPingTimer.Start();
        }

        #endregion

        #region Event handler

        /// <summary>
        /// Runs on each tick: it marks the timer as elapsed so later pings reschedule it, pings,
        /// then restarts the one-shot timer.
        /// </summary>
        private void _serverPingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_serverPingTimer)
            {
                _elapsed = true;
            }

            PingServer();
            
            _serverPingTimer.Start();
        }
        
        #endregion
        
        #region Static helper methods
         
        private bool ValueChanged(ADDIN_STATE pOld, ADDIN_STATE pNew)
        {
            return pOld != pNew;
        }
        
        private bool ValueChanged(UNAUTHORIZED_STATE? pOld, UNAUTHORIZED_STATE? pNew)
        {
            // Both parts are compared so null and the default value differ. Example: null against
            // the default value gives equal GetValueOrDefault results but different HasValue, so
            // the result is true.
            return pOld.GetValueOrDefault() != pNew.GetValueOrDefault() 
                   || pOld.HasValue != pNew.HasValue;
        }
        
        #endregion

    }
}
