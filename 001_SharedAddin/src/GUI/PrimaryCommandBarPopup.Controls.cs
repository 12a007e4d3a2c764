/*
 * Builds a popup on the given command bar: a top level of buttons, then a help submenu filled in
 * its own step, then the developer tools item. Every control is added as temporary, with no Before
 * position, so each one goes after the previous one and the build order is the menu order. Every
 * Controls collection is used only inside a using block around WithComCleanup, and only while its
 * items are added. The form and policy subscriptions are set up after the controls exist, and the
 * control state is set last.
 */
using System;
using Microsoft.Office.Core;
using SharedAddin.Extensions;
using SharedAddin.GUI.Forms;
using SharedAddin.Settings;
using PopupResources = SharedAddin.Resources.GUI.CommandBars.PrimaryCommandBarPopup;

namespace SharedAddin.GUI
{
    /// <summary>
    /// Builds the popup menu of the primary command bar: display status, options, configuration,
    /// invitation, a help submenu, and the developer tools item when they are enabled.
    /// </summary>
    public sealed partial class PrimaryCommandBarPopup
    {
        /// <summary>
        /// pFrmAboutBox is not created here; it is passed on to ExplorerButtons, which shows it
        /// modally on each About click.
        /// </summary>
        public PrimaryCommandBarPopup(CommandBar pCommandBar, AboutBox pFrmAboutBox)
        {
            _missing = Type.Missing;
            _addinSettings = AddinSettings.Instance;
            _serverPolicy = ServerPolicy.Instance;
            // This popup creates and owns the form; ExplorerButtons only shows it, hides it, and
            // turns a user's close into a hide.
            _frmDeveloperTools = new DeveloperTools();
            _explorerButtons = new ExplorerButtons(_frmDeveloperTools, pFrmAboutBox);

            using (var controls = pCommandBar.Controls.WithComCleanup())
            {
                // The last argument, true, makes the popup temporary, so Office does not keep it
                // once the application closes.
                _cmdBarPopup = (CommandBarPopup)controls.Resource.Add(MsoControlType.msoControlPopup, _missing, _missing, _missing, true);
            }
            _cmdBarPopup.Caption = PopupResources.PopupCaption;
            _cmdBarPopup.Tag = PRIMARY_COMMAND_BAR_POPUP_TAG;

            // The display status button is added with no click handler; the add-in's status form
            // handles its clicks.
            using (var controls = _cmdBarPopup.Controls.WithComCleanup())
            {
                // The Outlook 2003 add-in's status form handles this button's clicks.
                BtnDisplayStatus = AddButton(controls.Resource, PopupResources.ButtonDisplayStatusCaption, null);
                _btnMessageOptions = AddButton(controls.Resource, PopupResources.ButtonMessageOptionsCaption, _btnMessageOptions_Click);
                _btnGeneralConfiguration = AddButton(controls.Resource, PopupResources.ButtonGeneralConfigurationCaption, _btnGeneralConfiguration_Click);
                _btnSendInvite = AddButton(controls.Resource, PopupResources.ButtonSendInviteCaption, _btnSendInvite_Click);
                // The help popup is created in this block and filled in the next one, through its
                // own Controls collection.
                _cmdBarPopupHelp = (CommandBarPopup)controls.Resource.Add(MsoControlType.msoControlPopup, _missing, _missing, _missing, true);
            }
            _cmdBarPopupHelp.Caption = PopupResources.PopupHelpCaption;

            using (var controls = _cmdBarPopupHelp.Controls.WithComCleanup())
            {
                _btnHelpGuide = AddButton(controls.Resource, PopupResources.ButtonHelpGuideCaption, _btnHelpGuide_Click);
                _btnKnowledgebase = AddButton(controls.Resource, PopupResources.ButtonKnowledgebaseCaption, _btnKnowledgebase_Click);
                _btnAbout = AddButton(controls.Resource, PopupResources.ButtonAboutCaption, _btnAbout_Click);
            }

            // This runs only after every other control above exists.
            DisplayDeveloperToolsMenuItem();
            _frmDeveloperTools.VisibleChanged += _frmDeveloperTools_VisibleChanged;
            _frmDeveloperTools.FormClosing += _frmDeveloperTools_FormClosing;
            _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;
            // This comes last, so the state it sets covers every control created above.
            UpdateControlState();
        }

        /// <summary>
        /// The button goes into whichever collection the caller passes, and the field then refers
        /// to the newest button added this way.
        /// </summary>
        private void DisplayDeveloperToolsMenuItemHelper(CommandBarControls pControls)
        {
            _btnDeveloperTools = AddButton(pControls, PopupResources.ButtonDeveloperToolsDisplayCaption, _btnDeveloperTools_Click);
        }

        /// <summary>
        /// Adds a temporary button at the end of pControls with the given caption. A null pClick
        /// leaves the button without a handler, as with the display status button.
        /// </summary>
        private CommandBarButton AddButton(CommandBarControls pControls, string pCaption, _CommandBarButtonEvents_ClickEventHandler pClick)
        {
            var button = (CommandBarButton)pControls.Add(MsoControlType.msoControlButton, _missing, _missing, _missing, true);
            button.Caption = pCaption;

            if (pClick != null)
            {
                button.Click += pClick;
            }

            return button;
        }
    }
}
