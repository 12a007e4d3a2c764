/*
 * Drives a WinForms ProgressBar from a subclass's dividend and divisor, polled by a one-shot timer
 * that restarts itself while enabled. Update takes a lock and marshals the refresh to the
 * control's UI thread with BeginInvoke; Display, Finish and Reset marshal the same way. Meters
 * built without a control also honour transparent mode, which hides the meter while the primary
 * toolbar is off.
 */
using System.Windows.Forms;
using System;
using SharedAddin.Settings;
using System.Timers;

namespace SharedAddin.GUI.ProgressMeter
{
	public abstract class AbstractProgressMeter : IDisposable
	{
		#region private data members
		/// <summary>
		/// Poll interval in milliseconds.
		/// </summary>
		private const int PROGRESS_METER_TIMER_INTERVAL = 1000;
		private readonly object _padlock = new object();

		private DisplayProgressMeterDelegate _displayDelegate = null;
		private AddinSettings _addinSettings = null;
		protected System.Timers.Timer _progressMeterTimer = null;

		protected  ProgressBar _progressMeterCtrl = null;
		protected bool _attached = false;
		private bool _affectedByTransparentMode = false;
		private bool _progressTimerEnabled = false;

		private delegate void DisplayProgressMeterDelegate(bool pDisplay);
		#endregion

		#region abstract methods
		protected abstract void GetProgressMeterData(out decimal dividend, out decimal divisor);
		#endregion #region abstract methods

		#region constructor
		protected AbstractProgressMeter(ProgressBar pProgressBar)
		{
			_progressMeterCtrl = pProgressBar;

			if (!pProgressBar.IsHandleCreated)
			{
				// Reading Handle creates it, so the IsHandleCreated checks pass and InvokeRequired
				// can marshal.
				IntPtr forceHandleCreation = pProgressBar.Handle;
			}

			Initialize();
		}

		/// <summary>
		/// No control is given here; _progressMeterCtrl stays null until a subclass sets it, and
		/// until then every UI method does nothing.
		/// </summary>
		protected AbstractProgressMeter()
		{
			Initialize();
			_affectedByTransparentMode = true;
		}

		private void Initialize()
		{
			_displayDelegate = new DisplayProgressMeterDelegate(Display);
			_addinSettings = AddinSettings.Instance;
			_progressMeterTimer = new System.Timers.Timer();
			_progressMeterTimer.Interval = PROGRESS_METER_TIMER_INTERVAL;
			// One-shot firing keeps ticks from overlapping: the next start happens only after
			// Update returns.
			_progressMeterTimer.AutoReset = false;
			_progressMeterTimer.Enabled = false;
			_progressMeterTimer.Elapsed += new ElapsedEventHandler(ProgressMeterTimer_Elapsed);
		}
		#endregion #region constructor

		#region protected instance methods
		protected virtual void EnsureProgressMeterAttached()
		{
			_attached = false;
		}
		#endregion #region protected instance methods

		#region public instance methods
		public void Dispose()
		{
			// Only the timer is disposed; the progress bar stays with its owner.
			_progressMeterTimer.Dispose();
		}

		public void StartTimer()
		{
			lock(_progressMeterTimer)
			{
				_progressTimerEnabled = true;
				_progressMeterTimer.Start();
			}
		}

		public void StopTimer()
		{
			lock (_progressMeterTimer)
			{
				_progressTimerEnabled = false;
				_progressMeterTimer.Stop();
			}
		}

		public void Display(bool pDisplay)
		{
			if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
			{
				// Hiding is always allowed; showing is allowed unless this meter follows
				// transparent mode and the toolbar is hidden.
				if ((_affectedByTransparentMode && !InTransparentMode()) || !_affectedByTransparentMode || !pDisplay)
				{
					if (_progressMeterCtrl.InvokeRequired)
					{
						// The marshalled call re-enters Display on the UI thread, which repeats
						// the checks.
						_progressMeterCtrl.BeginInvoke(_displayDelegate, new object[] { pDisplay });
					}
					else
					{
						EnsureProgressMeterAttached();
						_progressMeterCtrl.Visible = pDisplay;
					}
				}
			}
		}

		public void Finish()
		{
			if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
			{
				if (_progressMeterCtrl.InvokeRequired)
				{
					_progressMeterCtrl.BeginInvoke(new MethodInvoker(Finish));
				}
				else
				{
					_progressMeterCtrl.Value = 100;
				}
			}
		}

		public void Reset()
		{
			if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
			{
				if (_progressMeterCtrl.InvokeRequired)
				{
					_progressMeterCtrl.BeginInvoke(new MethodInvoker(Reset));
				}
				else
				{
					_progressMeterCtrl.Value = 0;
				}
			}
		}

		public void Update()
		{
			lock (_padlock)
			{
				UpdateProgressMeter();
			}
		}
		#endregion #region public instance methods

		#region private instance methods
		private int CalculateProgressPercentage(decimal pDividend, decimal pDivisor)
		{
			if (pDivisor != 0)
			{
				// The cast truncates: 2 of 3 gives 66; 5 of 4 gives 125, out of range, so the
				// current value stays; divisor 0 gives 0.
				int percentage = (int)((pDividend / pDivisor) * 100);

				if (percentage >= 0 && percentage <= 100)
				{
					return percentage;
				}
				else
				{
					return _progressMeterCtrl.Value; // Keep existing value
				}
			}

			return 0;
		}

		private void ProgressMeterTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Update();

			// StopTimer takes the same lock, so a stop during Update prevents the restart.
			lock(_progressMeterTimer)
			{
				if(_progressTimerEnabled)
				{
					_progressMeterTimer.Start();
				}
			}
		}

		private bool InTransparentMode()
		{
			bool transparentMode = false;

			lock (_addinSettings)
			{
				transparentMode = !_addinSettings.PrimaryToolbarVisible;
			}

			return transparentMode;
		}

		private void UpdateProgressMeter()
		{
			if (_progressMeterCtrl != null && _progressMeterCtrl.IsHandleCreated)
			{
				if (_progressMeterCtrl.InvokeRequired)
				{
					// After BeginInvoke the lock in Update is released before the refresh runs on
					// the UI thread.
					_progressMeterCtrl.BeginInvoke(new MethodInvoker(UpdateProgressMeter));
				}
				else
				{
					decimal dividend, divisor;
					GetProgressMeterData(out dividend, out divisor);

					int percentage = CalculateProgressPercentage(dividend, divisor);
					_progressMeterCtrl.Value = percentage;
				}
			}
		}
		#endregion
	}
}
