#region Using Directives

using System;
using System.Windows.Forms;
using SharedAddin.GUI;
using SharedAddin.Log;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using MailExpressOutlook2003Addin.Resources.GUI;

#endregion

namespace MailExpressOutlook2003Addin.GUI
{
    /// <summary>
    /// This class handles the status display window.
    /// </summary>
    class StatusForm
    {
        #region Private Class Members

        private const string STATUS_FORM_NAME = "MailExpressStatus";
        private const int STATUS_FORM_WIDTH = 450;
        private const int STATUS_FORM_HEIGHT = 500;
        private readonly PrimaryCommandBarPopup _primaryCommandBarPopup;
        private readonly PrimaryCommandBar _primaryCommandBar;
        private readonly Form _statusForm;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the status window around the add-in's package viewer, hidden until the status
        /// button of the toolbar or of its popup shows it.
        /// </summary>
        public StatusForm(PrimaryCommandBar pPrimaryCommandBar)
        {
            _primaryCommandBar = pPrimaryCommandBar;
            _primaryCommandBarPopup = pPrimaryCommandBar.PrimaryCommandBarPopup;

            _statusForm = new Form
                          {
                              Name = STATUS_FORM_NAME,
                              Text = Resources.GUI.StatusForm.StatusFormCaption,
                              Width = STATUS_FORM_WIDTH,
                              Height = STATUS_FORM_HEIGHT
                          };
            SharedAddin.Addin.PackageViewer.Dock = DockStyle.Fill;
            _statusForm.Controls.Add(SharedAddin.Addin.PackageViewer);
            _statusForm.VisibleChanged += _statusForm_VisibleChanged;
            _statusForm.FormClosing += _statusForm_FormClosing;

            _primaryCommandBar.ButtonStatus.Click += _btnStatus_Click;
            _primaryCommandBarPopup.BtnDisplayStatus.Click += _btnDisplayStatus_Click;
        }

        #endregion

        /// <summary>
        /// This method fires when the status window visibility has changed
        /// </summary>
        /// <param name="sender">Sender of the event</param> 
        /// <param name="e">EventArgs for the event</param>
        private void _statusForm_VisibleChanged(object sender, EventArgs e)
        {
            // Keeps the toolbar caption in step with the window, whichever way it was shown or
            // hidden, so the button offers the opposite action.
            if (_statusForm.Visible)
            {
                _primaryCommandBarPopup.UpdateStatusButtonCaption(Resources.GUI.StatusForm.StatusButtonCaptionHide);
            }
            else
            {
                _primaryCommandBarPopup.UpdateStatusButtonCaption(Resources.GUI.StatusForm.StatusButtonCaptionDisplay);
            }
        }

        /// <summary>
        /// Closing the window by the user only hides it, so the same form instance can be shown again
        /// from the toolbar button.
        /// </summary>
        private void _statusForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            _statusForm.Hide();
            // Cancelling the close keeps the form from being disposed; without it, a later Show
            // would act on a disposed form.
            e.Cancel = true;
        }

        private void _btnStatus_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            ToggleStatusFormVisibility();
        }

        private void _btnDisplayStatus_Click(CommandBarButton pCtrl, ref bool pCancelDefault)
        {
            ToggleStatusFormVisibility();
        }

        /// <summary>
        /// Both toolbar buttons share this toggle, so one press shows a hidden window and the next
        /// hides it.
        /// </summary>
        private void ToggleStatusFormVisibility()
        {
            if (_statusForm.Visible)
            {
                _statusForm.Hide();
            }
            else
            {
                _statusForm.Show();
            }
        }
    }
}
