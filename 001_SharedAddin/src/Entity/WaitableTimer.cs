/*
 * Wraps a System.Timers.Timer so that Elapsed handlers run under a lock shared with Dispose.
 * Dispose therefore blocks until a running handler finishes, and ticks that arrive after disposal
 * raise nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Timers;

namespace SharedAddin.Entity
{
	internal class WaitableTimer: Timer, IDisposable
	{
        private readonly object _padlock = new object();
		private bool _disposed;

		public WaitableTimer()
		{
			// The base timer's event is routed through the lock; subscribers attach to the hiding
			// Elapsed below.
			base.Elapsed += WaitableTimer_Elapsed;
		}

		#region Override

        [SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithEstimatedHighComplexity")]
        void WaitableTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
		    lock (_padlock)
		    {
		        if (_disposed)
		        {
		            // A tick already queued when Dispose ran can still arrive here; it raises
		            // nothing.
		            AutoReset = false;
		            return;
		        }

		        OnElapsed(sender, e);
		    }
		}

	    protected virtual void OnElapsed(object sender, ElapsedEventArgs e)
		{
            if (Elapsed != null) 
                Elapsed(sender, e);
		}

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        [SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithEstimatedHighComplexity")]
        public void Dispose()
		{
            lock (_padlock)
			{
                this.Stop();
                base.Dispose();
                _disposed = true;
                Log.Logger.Log.Debug("Timer stopped");
            }
		}
		#endregion 

        public new event ElapsedEventHandler Elapsed;
	}
}
