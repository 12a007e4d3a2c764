using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Extensions;
using SharedAddin.Settings;
using InspectorCommandBarResources = SharedAddin.Resources.GUI.CommandBars.InspectorCommandBar;

namespace SharedAddin.GUI.CommandBars
{
    /// <summary>
    /// Builds the add-in's bar in one Outlook 2003 compose window: attach file, send options and
    /// the reply link choice. Every control's tag carries this bar's key.
    /// </summary>
    internal partial class InspectorCommandBar
    {
        public InspectorCommandBar(Inspector pInspector)
        {
            _missing = Type.Missing;
            _inspector = pInspector;
            _mailItem = pInspector.CurrentItem as MailItem;
            _inspectorButtons = new InspectorButtons();
            _serverPolicy = ServerPolicy.Instance;
            _key = Guid.NewGuid().ToString();

            using (var commandBars = _inspector.CommandBars.WithComCleanup())
            {
                _commandBar = commandBars.Resource.Add(Name, MsoBarPosition.msoBarTop, _missing, true);
            }

            using (var controls = _commandBar.Controls.WithComCleanup())
            {
                // The attach file button comes first: DisplayCommandBarExclusively finds the bars by
                // their first control's tag.
                _btnAttachFile = (CommandBarButton)controls.Resource.Add(MsoControlType.msoControlButton, _missing, _missing, _missing, true);
                _btnSendOptions = (CommandBarButton)controls.Resource.Add(MsoControlType.msoControlButton, _missing, _missing, _missing, true);
                _cmbIncludeReplyLink = (CommandBarComboBox)controls.Resource.Add(MsoControlType.msoControlComboBox, _missing, _missing, _missing, true);
            }

            _btnAttachFile.Caption = InspectorCommandBarResources.ButtonAttachFileCaption;
            _btnAttachFile.Tag = ATTACH_FILE_BUTTON_UNIQUE_TAG_PREFIX + _key;
            _btnAttachFile.Click += _btnAttachFile_Click;

            _btnSendOptions.Caption = InspectorCommandBarResources.ButtonSendOptionsCaption;
            _btnSendOptions.Tag = SEND_OPTIONS_BUTTON_UNIQUE_TAG_PREFIX + _key;
            _btnSendOptions.Click += _btnSendOptions_Click;

            // Entries in REPLY_LINK_INCLUDED order from 1, as the change handler casts the index.
            _cmbIncludeReplyLink.Caption = InspectorCommandBarResources.ComboBoxIncludeReplyLinkCaption;
            _cmbIncludeReplyLink.Tag = INCLUDE_REPLY_LINK_COMBO_BOX_TAG_PREFIX + _key;
            _cmbIncludeReplyLink.Width = INCLUDE_REPLY_LINK_MENU_WIDTH;
            _cmbIncludeReplyLink.AddItem(InspectorCommandBarResources.ComboBoxIncludeReplyLinkAlways, _missing);
            _cmbIncludeReplyLink.AddItem(InspectorCommandBarResources.ComboBoxIncludeReplyLinkWhenManaged, _missing);
            _cmbIncludeReplyLink.AddItem(InspectorCommandBarResources.ComboBoxIncludeReplyLinkDontInclude, _missing);
            _cmbIncludeReplyLink.ListIndex = DEFAULT_INCLUDE_REPLY_LINK_INDEX;
            _cmbIncludeReplyLink.Change += _cmbIncludeReplyLink_Change;

            _serverPolicy.PolicyChanged += ServerPolicy_PolicyChanged;
        }

        /// <summary>
        /// Called when the compose window closes: stops following the policy and deletes the bar.
        /// </summary>
        public void Dispose()
        {
            _serverPolicy.PolicyChanged -= ServerPolicy_PolicyChanged;
            RemoveCommandBar(_inspector);
        }
    }
}
