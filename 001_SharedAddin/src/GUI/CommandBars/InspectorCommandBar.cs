/*
 * Manages the add-in's command bar inside one Outlook inspector: an attach-file button, a
 * send-options button and a reply-link combo box, whose events are passed to InspectorButtons
 * along with the inspector. A bar is recognised by the tag on its first control, which is the
 * attach-file prefix followed by this instance's key. That tag lets each instance enable its own
 * bar and hide the bars of others. Control states are refreshed from the reply-link preference,
 * the add-in's disabled state and server policy changes. Removal deletes only the bar carrying
 * this instance's full tag.
 */
using System;
using Microsoft.Office.Interop.Outlook;


using Microsoft.Office.Core;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using OutlookInspector = Microsoft.Office.Interop.Outlook;
using SharedAddin.Settings;

namespace SharedAddin.GUI.CommandBars
{
	internal partial class InspectorCommandBar: IDisposable
	{
        #region Member Variables
	    public static readonly String Name = Resources.GUI.CommandBars.InspectorCommandBar.CommandBarInspectorName;

	    private const String INCLUDE_REPLY_LINK_COMBO_BOX_TAG_PREFIX = "MailExpressIncludeReplyLink";
        private const String SEND_OPTIONS_BUTTON_UNIQUE_TAG_PREFIX = "MailExpressSendOptions";
        private const String ATTACH_FILE_BUTTON_UNIQUE_TAG_PREFIX = "MailExpressAttachFile";
        private const Int32 INCLUDE_REPLY_LINK_MENU_WIDTH = 170;
        private const Int32 DEFAULT_INCLUDE_REPLY_LINK_INDEX = 1;

        private CommandBarComboBox _cmbIncludeReplyLink;
        private CommandBarButton _btnAttachFile;
        private CommandBarButton _btnSendOptions; 
        private CommandBar _commandBar;

        private readonly InspectorButtons _inspectorButtons;
	    private readonly Inspector _inspector;
        private readonly MailItem _mailItem;
	    private readonly ServerPolicy _serverPolicy;
        private readonly String _key;
        /// <summary>
        /// Used as the combo box's list index: UpdateButtonState writes it back as ListIndex, and
        /// the change handler casts ListIndex to it.
        /// </summary>
        private REPLY_LINK_INCLUDED _replyLinkIncluded;
	    private readonly object _missing;

	    #endregion

        #region Public Method

        public void UpdateCommandBar()
        {
            UpdateButtonState(_commandBar);
        }

        public void DisplayCommandBarExclusively()
        {
            var tag = ATTACH_FILE_BUTTON_UNIQUE_TAG_PREFIX + _key;
            foreach (var commandBar in _inspector.CommandBars.ComLinq<CommandBar>())
            {
                // Built-in and empty bars are skipped, and Controls is 1-based, so Controls[1] is
                // the first control. Matching on the prefix alone finds the bars of every
                // instance, and UpdateCommandBarState then picks out this instance's bar by its
                // full tag.
                if (!commandBar.BuiltIn && commandBar.Controls.Count > 0)
                {
                    if (commandBar.Controls[1].Tag.Contains(ATTACH_FILE_BUTTON_UNIQUE_TAG_PREFIX))
                    {
                        UpdateCommandBarState(commandBar, tag);
                    }
                }
            }
        }
        #endregion

        #region Private method
        private void GetControlPreferences()
        {
                _replyLinkIncluded = _inspectorButtons.GetReplyLinkIncludedPreference(_inspector);
        }

        #region Events
        private void _btnAttachFile_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
		{
            _inspectorButtons.btnAttachFile_Click(_inspector);
    	}

        private void _btnSendOptions_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
		{
            _inspectorButtons.btnSendOptions_Click(_inspector);	
    	}
		
		private void _cmbIncludeReplyLink_Change(CommandBarComboBox pCtrl)
		{
            // A ListIndex of 0 means nothing is selected, so a change to no selection is ignored
            // and the stored preference stays as it was.
            if (pCtrl.ListIndex > 0)
            {
                _replyLinkIncluded = (REPLY_LINK_INCLUDED)pCtrl.ListIndex;
                _inspectorButtons.btnIncludeReplyLink_Click(_replyLinkIncluded, _inspector);
            }
        }
        #endregion

        private void UpdateButtonState(CommandBar pCommandBar)
        {
            var state = AddinState.Instance;

            // update controls
            GetControlPreferences();
            if (_cmbIncludeReplyLink.Enabled)
            {
                _cmbIncludeReplyLink.ListIndex = (int)_replyLinkIncluded;
            }

            foreach (var control in pCommandBar.Controls.ComLinq<CommandBarControl>())
            {
                // Every control, the combo box included, follows the add-in's disabled state; the
                // combo's visibility is then set separately from InspectorButtons.
                control.Enabled = !state.IsDisabled();
            }
            _cmbIncludeReplyLink.Visible = _inspectorButtons.btnIncludeReplyLink_GetVisible();
        }

        private void UpdateCommandBarState(CommandBar pCommandBar, String pControlTag)
        {
            using (var controls = pCommandBar.Controls.WithComCleanup())
            {
                if (controls.Resource[1].Tag.Equals(pControlTag))
                {
                    // enable this command bar
                    pCommandBar.Enabled = true;
                    // The matching bar is always enabled but shown only when the user's
                    // primary-toolbar visibility setting is on.
                    pCommandBar.Visible = PrimaryToolbarVisible();
                    UpdateButtonState(pCommandBar);
                }
                else
                {
                    // disable this command bar
                    pCommandBar.Enabled = false;
                    // Bars whose first tag belongs to another instance are both disabled and
                    // hidden, so only this instance's bar is active.
                    pCommandBar.Visible = false;
                }
            }
        }

        private void RemoveCommandBar(Inspector pInspector)
        {
            var tag = ATTACH_FILE_BUTTON_UNIQUE_TAG_PREFIX + _key;
            try
            {
                foreach (var commandBar in _inspector.CommandBars.ComLinq<CommandBar>())
                {
                    using (var controls = commandBar.Controls.WithComCleanup())
                    {
                        // Only a non-built-in bar whose first control carries this instance's full
                        // tag is deleted. Any failure during the loop is logged as a warning
                        // instead of being thrown.
                        if ((!commandBar.BuiltIn) && 
                            controls.Resource.Count > 0 && 
                            controls.Resource[1].Tag.Equals(tag))
                        {
                            commandBar.Delete();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Log.Warn("Removing inspector command bar", ex);
            }
        }
        #endregion

        /// <summary>
        /// On a server policy change, the states are re-applied to this instance's own bar.
        /// </summary>
        private void ServerPolicy_PolicyChanged(object sender, EventArgs e)
		{
            UpdateButtonState(_commandBar);
		}

        #region Accessors
        /// <summary>
        /// Returns the visibility of the toolbar
        /// </summary>
        /// <returns></returns>
        private bool PrimaryToolbarVisible()
        {
            var addinSettings = AddinSettings.Instance;
            // The settings singleton is locked while it is read, as in the other code that reads
            // or writes it.
            lock (addinSettings)
            {
                return (addinSettings.PrimaryToolbarVisible);
            }
        }

        #endregion

    }
}
