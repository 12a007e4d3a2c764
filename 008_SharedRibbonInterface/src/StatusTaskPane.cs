/*
 * Creates an Outlook custom task pane for one explorer window and keeps its layout in the shared
 * add-in settings instance. The constructor adds the pane, forbids top and bottom docking, then
 * restores the saved dock position, size and visibility. SavePreferences writes these values back
 * and saves them, and both load and save lock the settings instance.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using SharedAddin;
using SharedRibbonInterface.Resources;

namespace SharedRibbonInterface
{
    public class StatusTaskPane
    {
        readonly SharedAddin.Settings.AddinSettings _addinSettings;
        public CustomTaskPane Pane { get; private set; }

        public StatusTaskPane(SharedAddin.Addin pAddin, CustomTaskPaneCollection pPaneCollection, Explorer pExplorer)
        {
            _addinSettings = SharedAddin.Settings.AddinSettings.Instance;

            Pane = pPaneCollection.Add(SharedAddin.Addin.PackageViewer,
                Resources.StatusTaskPane.TaskPaneTitle,
                pExplorer);
            // With horizontal docking barred, the pane can only dock left or right, or float.
            Pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;

            LoadPreferences();
        }

        public void SavePreferences()
        {
            lock (_addinSettings)
            {
                _addinSettings.TaskPaneWidth = Pane.Width;
                _addinSettings.TaskPaneVisible = Pane.Visible;
                _addinSettings.TaskPaneDockPosition = (int)Pane.DockPosition;
                // Height is recorded only while floating, so a docked pane leaves the last
                // floating height in the settings.
                if(Pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    _addinSettings.TaskPaneHeight = Pane.Height;
                }
                _addinSettings.SaveXmlDestinedSettings();
            }
        }

        public void ToggleTaskPaneVisibility()
        {
            Pane.Visible = !Pane.Visible;
        }

        private void LoadPreferences()
        {
            lock (_addinSettings)
            {
                Pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

                // A negative stored position, such as -1, skips restoring and leaves the pane
                // docked right.
                if (_addinSettings.TaskPaneDockPosition >= 0)
                {
                    MsoCTPDockPosition dockPosition = (MsoCTPDockPosition)_addinSettings.TaskPaneDockPosition;
                    Pane.DockPosition = dockPosition;

                    if (dockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                    {
                        Pane.Height = _addinSettings.TaskPaneHeight;
                    }
                }

                // Width and visibility are restored whether or not a dock position was saved.
                Pane.Width = _addinSettings.TaskPaneWidth;
                Pane.Visible = _addinSettings.TaskPaneVisible;
            }
        }
    }
}
