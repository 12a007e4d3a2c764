#region

using System;
using System.Windows.Forms;
using SharedAddin.Entity;
using SharedAddin.GUI;
using SharedAddin.Log;
using SharedAddin.Processors;
using SharedAddin.Resources.Monitors;

#endregion

namespace SharedAddin.Monitors
{
    /// <summary>
    /// Owns the sent item and outbox monitors created by EntityFactory and disposes them together.
    /// </summary>
    public class MonitorManager : IDisposable
    {
        public SentItemMonitor[] SentItemMonitors { get; private set; }
        public OutboxMonitor[] OutboxMonitors { get; private set; }

        public MonitorManager(AbstractExchangeState pExchangeState, Preprocessor pPreprocessor)
        {
            SentItemMonitors =
                EntityFactory.SentItemMonitors();
            OutboxMonitors =
                EntityFactory.OutboxMonitors(pPreprocessor, pExchangeState);
        }

        /*
         * Name: Dispose
         * Description: Dispose of the sent item and outbox monitors
         * */

        public void Dispose()
        {
            // Either array may be null, so each is checked before it is disposed.
            if (OutboxMonitors != null)
            {
                Logger.Log.Info("Disposing outbox monitors");
                foreach (OutboxMonitor oMonitor in OutboxMonitors)
                {
                    oMonitor.Dispose();
                }
            }

            if (SentItemMonitors != null)
            {
                Logger.Log.Info("Disposing sent item monitors");
                foreach (SentItemMonitor sMonitor in SentItemMonitors)
                {
                    sMonitor.Dispose();
                }
            }
        }

        /*
         * Name: ProperlyInitialized
         * Description: Check the configuration to make sure its valid.
         * */

        public bool ProperlyInitialized()
        {
            // A null validator means there is no check, and the configuration counts as valid.
            IMonitorValidator monitorValidator =
                EntityFactory.MonitorValidator(OutboxMonitors, SentItemMonitors);

            if (monitorValidator != null && !(monitorValidator.ValidConfiguration()))
                return false;

            return true;
        }

        /*
         * Name: HandleImproperInitialization
         * Description: If the addin has been improperly setup
         *              we want to disable against further use until
         *              the problem is remediated
         * */

        public void HandleImproperInitialization()
        {
            // The state is set before the modal box so the add-in is already flagged while the box
            // waits for the user.
            AddinState.Instance.State = ADDIN_STATE.IMPROPER_INITIALIZATION;

            Logger.Log.Info("The addin was improperly initialized");

            // Display a message box letting the user know we are disabling
            OutlookMessageBox.ShowModal(Resources.Monitors.MonitorManager.ImproperInitializationMessage,
                                        Resources.Monitors.MonitorManager.ImproperInitializationCaption,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
        }
    }
}
