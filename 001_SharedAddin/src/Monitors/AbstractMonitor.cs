#region

using System;
using System.Runtime.InteropServices;
using System.Timers;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;

#endregion

namespace SharedAddin.Monitors
{
    /// <summary>
    /// Base for folder monitors: subclasses react to items added to the folder and to a polling
    /// timer.
    /// </summary>
    public abstract class AbstractMonitor : IDisposable
    {
        private readonly MAPIFolder _folder;
        private readonly Items _folderItems;
        private readonly WaitableTimer _timer;

        public string StoreID { get; private set; }

        /// <summary>
        /// Follows items added to pFolder and polls it every pInterval milliseconds; each poll
        /// starts the next once it returns.
        /// </summary>
        protected AbstractMonitor(MAPIFolder pFolder, int pInterval)
        {
            _folder = pFolder;
            StoreID = pFolder.StoreID;
            _folderItems = pFolder.Items;
            _folderItems.ItemAdd += _folderItems_ItemAdd;

            _timer = new WaitableTimer { Interval = pInterval, AutoReset = false };
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        /*
         * Name: ItemAdd
         * Description: Hook into the items
         *              collection Item Add event
         * Parameters:
         *      pItem: COM Object that was added
         * */

        protected abstract void ItemAdd(object pItem);

        /*
         * Name: TimerElapsed
         * Description: Hook into the timer's elapsed
         *              event that will be used to
         *              poll for changes
         * */

        protected abstract void TimerElapsed();

        /*
         * Name: Dispose
         * Description: Dispose the timer and references
         *              to the Outlook objects
         * */

        public void Dispose()
        {
            // The timer is stopped before the COM references are released, so polling does not
            // continue against released folder objects.
            _timer.Dispose();

            if (_folder != null)
                _folder.ReleaseComObject();

            if (_folderItems != null)
                _folderItems.ReleaseComObject();
        }

        /*
         * Name: _timer_Elapsed
         * Description: Hook into the timer's elapsed
         *              event and pass it to the child
         *              class so that it can poll for
         *              changes
         * */

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer restarts only after TimerElapsed returns, so polls never overlap. If
            // TimerElapsed throws, the timer is still restarted and polling continues.
            try
            {
                TimerElapsed();
            }
            finally
            {
                _timer.Start();
            }
        }

        /*
         * Name: _folderItems_ItemAdd
         * Description:  Hook into the items
         *               collection Item Add event
         *               and pass it to the child
         *               class so that it can 
         *               perform necessary actions
         * */

        private void _folderItems_ItemAdd(object pItem)
        {
            ItemAdd(pItem);
        }
    }
}
