/*
 * Holds part of the add-in's primary command bar popup: its buttons, a second popup, and handlers
 * for them. Each click handler passes the call straight to the shared ExplorerButtons instance.
 * This class itself only sets button captions, visibility and enabled state. Caption updates are
 * skipped once the application-exiting event is signaled, and the policy-changed handler refreshes
 * the send-invite button.
 */
using System;
using Microsoft.Office.Core;
using SharedAddin.Extensions;
using SharedAddin.Resources.GUI.CommandBars;
using SharedAddin.Settings;
using SharedAddin.GUI.Forms;

namespace SharedAddin.GUI
{
    public sealed partial class PrimaryCommandBarPopup
    {
        private const string PRIMARY_COMMAND_BAR_POPUP_TAG = "{044AE3E6-ADD9-4681-8E81-B9AAA77515F0}";

        private readonly CommandBarButton _btnGeneralConfiguration;
        private readonly CommandBarButton _btnMessageOptions;
        private readonly CommandBarButton _btnKnowledgebase;
        private readonly CommandBarButton _btnSendInvite;
        private readonly CommandBarButton _btnHelpGuide;
        private readonly CommandBarButton _btnAbout;
        private readonly CommandBarPopup _cmdBarPopup;
        private readonly CommandBarPopup _cmdBarPopupHelp;
        private readonly DeveloperTools _frmDeveloperTools;
        private readonly ExplorerButtons _explorerButtons;
        private readonly object _missing;
        private readonly AddinSettings _addinSettings;
        private readonly ServerPolicy _serverPolicy;
        /// <summary>
        /// Unlike the other buttons this field is not readonly, so it can be set after
        /// construction; the VisibleChanged handler below writes its caption.
        /// </summary>
        private CommandBarButton _btnDeveloperTools;
        
        public CommandBarButton BtnDisplayStatus { get; private set; }

        private void _btnMessageOptions_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            _explorerButtons.btnMessageOptions_Click();
        }

        private void _btnSendInvite_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            _explorerButtons.btnSendInvite_Click();
        }
        
        private void _btnHelpGuide_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            _explorerButtons.btnHelpGuide_Click();
        }

        private void _btnKnowledgebase_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            _explorerButtons.btnKnowledgebase_Click();
        }

        private void _btnGeneralConfiguration_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            _explorerButtons.btnGeneralConfiguration_Click();
        }

        private void _btnAbout_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            _explorerButtons.btnAbout_Click();
        }
    
        private void _btnDeveloperTools_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            _explorerButtons.btnDeveloperTools_Click();
        }
        
        private void _frmDeveloperTools_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            _explorerButtons.frmDeveloperTools_FormClosing(sender, e);
        }
        
        /// <summary>
        /// Both send-invite helpers copy the current answer from ExplorerButtons onto the button
        /// and store nothing, so they must run again whenever that answer may change, as
        /// UpdateControlState does.
        /// </summary>
        private void btnSendInvite_GetVisible()
        {
            _btnSendInvite.Visible = _explorerButtons.btnSendInvite_Visible();
        }

        private void btnSendInvite_GetEnabled() 
        {
            _btnSendInvite.Enabled = _explorerButtons.btnSendInvite_GetEnabled();
        }

        void _serverPolicy_PolicyChanged(object sender, EventArgs e)
        {
            UpdateControlState();
        }

        void _frmDeveloperTools_VisibleChanged(object sender, EventArgs e)
        {
            // WaitOne with a zero timeout only tests whether the exit event is signaled, without
            // blocking; while not exiting, the caption switches to the hide text when the form is
            // visible and to the display text otherwise.
            if (!Addin.ApplicationExiting.WaitOne(0, false))
                _btnDeveloperTools.Caption = _frmDeveloperTools.Visible
                ? Resources.GUI.CommandBars.PrimaryCommandBarPopup.ButtonDeveloperToolsHideCaption
                : Resources.GUI.CommandBars.PrimaryCommandBarPopup.ButtonDeveloperToolsDisplayCaption;
        }

        private void DisplayDeveloperToolsMenuItem()
        {
            // UseDeveloperTools is read, and the helper runs, inside the same settings lock; the
            // Controls wrapper is disposed as soon as the helper returns.
            lock(_addinSettings) 
            {
                if (_addinSettings.UseDeveloperTools)
                {
                    using (var wrapper = _cmdBarPopup.Controls.WithComCleanup())
                    {
                        DisplayDeveloperToolsMenuItemHelper(wrapper.Resource);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same non-blocking exit check, so a status update that arrives during shutdown
        /// leaves the caption as it is.
        /// </summary>
        public void UpdateStatusButtonCaption(string pCaption)
        {
            if (!Addin.ApplicationExiting.WaitOne(0, false))
                BtnDisplayStatus.Caption = pCaption;
        }

        /// <summary>
        /// Sets visibility first and then enabled state, each asked for fresh from ExplorerButtons.
        /// </summary>
        public void UpdateControlState()
        {
            btnSendInvite_GetVisible();
            btnSendInvite_GetEnabled();
        }
    }
}
