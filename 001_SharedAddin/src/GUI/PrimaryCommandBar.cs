/*
 * Builds and maintains the add-in's toolbar in the active Outlook explorer and keeps its placement
 * in the shared settings. The constructor creates the bar with an icon button and a hidden status
 * button, hands the bar to the popup menu, and applies the saved position and visibility. After
 * that, the OnUpdate handler stores visibility changes the user makes, and DisplayStatusButton
 * swaps which of the two buttons is visible. SavePreferences writes the placement back and saves
 * it, and Remove deletes the bar. Settings are read and written only under a lock on the settings
 * instance.
 */
using Microsoft.Office.Core;
using SharedAddin.Extensions;
using SharedAddin.GUI.Forms;
using SharedAddin.Settings;
using System;
using SharedAddin.Resources.GUI;

namespace SharedAddin.GUI
{
    /// <summary>
    /// Provides an interface that abstracts the method used to display SharedSpace functionality 
    /// within an Office application.
    /// </summary>
    public sealed class PrimaryCommandBar
    {
        #region Member Variables
        /// <summary>
        /// A fixed tag that identifies the status button among the bar's controls.
        /// </summary>
        private const String BUTTON_STATUS_TAG = "{8951C477-AD2A-48e6-8BB4-69D3D769E709}";

        private readonly CommandBarButton _btnIcon;
        private readonly CommandBar _cmdBarPrimary;
        private readonly Microsoft.Office.Core.CommandBars _cmdBars;
        private readonly AddinSettings _addinSettings;
        private readonly Forms.AboutBox _frmAboutBox;
        /// <summary>
        /// Passed for optional COM parameters so that they take their defaults.
        /// </summary>
        private readonly object _missing = Type.Missing;

        public PrimaryCommandBarPopup PrimaryCommandBarPopup { get; private set; }
        public CommandBarButton ButtonStatus { get; private set; }
        /// <summary>
        /// The last visibility the add-in saw; OnUpdate compares the bar against it to detect
        /// changes made by the user.
        /// </summary>
        public bool Visible { get; private set; }

        #endregion 

        #region Constructor
        /// <summary>
        /// Builds the add-in's toolbar in the active explorer: the icon button that opens the about
        /// box, the status button that takes its place while transmissions fail, and the popup
        /// menu; then applies the saved position and visibility.
        /// </summary>
        public PrimaryCommandBar()
        {
            _addinSettings = AddinSettings.Instance;
            _frmAboutBox = new Forms.AboutBox();

            // Only the CommandBars collection is kept; the explorer's own reference is released
            // when the using block ends.
            using (var explorer = Addin.Application.ActiveExplorer().WithComCleanup())
            {
                _cmdBars = explorer.Resource.CommandBars;
            }
            // The final true makes the bar temporary, so Office does not keep it between sessions;
            // its placement is restored from settings instead.
            _cmdBarPrimary = _cmdBars.Add(Resources.GUI.CommandBars.PrimaryCommandBar.CommandBarPrimaryName, MsoBarPosition.msoBarTop, _missing, true);

            using (var controls = _cmdBarPrimary.Controls.WithComCleanup())
            {
                // Both buttons are added as temporary controls, with the icon button first.
                _btnIcon = (CommandBarButton)controls.Resource.Add(MsoControlType.msoControlButton, _missing, _missing, _missing, true);
                ButtonStatus = (CommandBarButton)controls.Resource.Add(MsoControlType.msoControlButton, _missing, _missing, _missing, true);
            }

            _btnIcon.Caption = Resources.GUI.CommandBars.PrimaryCommandBar.ButtonIconCaption;
            Util.Icon.SetButtonIcon(_btnIcon, Images.MailExpress.ToBitmap());
            _btnIcon.Click += _btnIcon_Click;
            ButtonStatus.Caption = Resources.GUI.CommandBars.PrimaryCommandBar.ButtonStatusCaption;
            ButtonStatus.Tag = BUTTON_STATUS_TAG;
            // The status button starts hidden, and DisplayStatusButton shows it in place of the
            // icon.
            ButtonStatus.Visible = false;

            PrimaryCommandBarPopup = new PrimaryCommandBarPopup(_cmdBarPrimary, _frmAboutBox);
            LoadPreferences();
            // Visible is read after LoadPreferences, so the first OnUpdate compares against the
            // restored state and not the default.
            Visible = _cmdBarPrimary.Visible;
            _cmdBars.OnUpdate += _cmdBars_OnUpdate;
        }
        #endregion

        #region Private methods
        private void LoadPreferences()
        {
            lock(_addinSettings) 
            {
                _cmdBarPrimary.RowIndex = _addinSettings.PrimaryToolbarRowIndex;
                _cmdBarPrimary.Top = _addinSettings.PrimaryToolbarTop;
                _cmdBarPrimary.Left = _addinSettings.PrimaryToolbarLeft;
                _cmdBarPrimary.Visible = _addinSettings.PrimaryToolbarVisible;
                _cmdBarPrimary.Position = _addinSettings.PrimaryToolbarPosition;
            }
        }

        #region Events
        /// <summary>
        /// Monitor the visibility of the PrimaryToolbar and store the changes in setting.
        /// </summary>
        void _cmdBars_OnUpdate ()
        {
            // WaitOne(0, false) tests the exit event without blocking; once it is signalled, this
            // handler stores nothing.
            if (!Addin.ApplicationExiting.WaitOne(0, false))
            {
                // The setting is written only when visibility differs from the last value seen.
                // For example, if the user hides the bar, Visible and the setting both become
                // false once, and later updates with the bar still hidden write nothing.
                if (_cmdBarPrimary.Visible != Visible)
                {
                    Visible = _cmdBarPrimary.Visible;
                    lock(_addinSettings)
                        _addinSettings.PrimaryToolbarVisible = _cmdBarPrimary.Visible;
                }
            }
        }

        void _btnIcon_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            // ShowDialog blocks until the about box closes, and the same form instance is reused
            // on every click.
            _frmAboutBox.ShowDialog();
        }
        #endregion
        #endregion 

        #region Public Methods
        /// <summary>
        /// Save PrimaryToolbar location and visibility preferences.
        /// </summary>
        public void SavePreferences()
        {
            lock(_addinSettings) 
            {
                _addinSettings.PrimaryToolbarTop = _cmdBarPrimary.Top;
                _addinSettings.PrimaryToolbarLeft = _cmdBarPrimary.Left;
                _addinSettings.PrimaryToolbarVisible = _cmdBarPrimary.Visible;
                _addinSettings.PrimaryToolbarRowIndex = _cmdBarPrimary.RowIndex;
                _addinSettings.PrimaryToolbarPosition = _cmdBarPrimary.Position;
                // All five values are copied and saved under one lock, so other code that locks
                // the settings never sees a partial update.
                _addinSettings.SaveXmlDestinedSettings();
            }
        }

        /// <summary>
        /// Change Down Arrow to Orange Circle 
        /// </summary>
        public void DisplayStatusButton(bool pDisplay)
        {
            if (!Addin.ApplicationExiting.WaitOne(0, false))
            {
                // Each branch acts only on a real change, so repeated calls with the same value
                // leave both buttons as they are.
                if (pDisplay && !ButtonStatus.Visible)
                {
                    ButtonStatus.Visible = true;
                    _btnIcon.Visible = false;
                }
                if (!pDisplay && ButtonStatus.Visible)
                {
                    ButtonStatus.Visible = false;
                    _btnIcon.Visible = true;
                }
            }
        }

        /// <summary>
        /// Cascade UpdateControlState to PrimaryCommandBarPopup
        /// </summary>
        public void UpdateControlState()
        {
            PrimaryCommandBarPopup.UpdateControlState();
        }

        /// <summary>
        /// Delete PrimaryCommandBar
        /// </summary>
        public void Remove()
        {
            _cmdBarPrimary.Delete();
        }
        #endregion 
    }
}
