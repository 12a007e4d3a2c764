using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Util;
using Dialogs = SharedAddin.Resources.GUI.Forms.Dialogs;

namespace SharedAddin.GUI.Forms
{
    /// <summary>
    /// A Yes/No question that can carry a "do not ask again" check box. Closing the window answers
    /// Cancel.
    /// </summary>
    public class MessageBoxYesNoCheck : Form
    {
        private readonly CheckBox _chbDontAskAgain;

        /// <param name="pShowCheckBox">Shows the check box that AskAgain reads back.</param>
        public MessageBoxYesNoCheck(string pCaption, string pMessage, bool pShowCheckBox)
        {
            _chbDontAskAgain = new CheckBox { AutoSize = true, Location = new Point(12, 0), Visible = pShowCheckBox };
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent(pCaption, pMessage));
        }

        /// <summary>
        /// Asks modally on the add-in's UI thread, from whichever thread it is called.
        /// </summary>
        public new DialogResult Show()
        {
            var result = DialogResult.Cancel;
            Addin.SyncContext.Send(delegate { result = ShowDialog(); }, null);
            return result;
        }

        /// <summary>
        /// False once the user has ticked "do not ask again".
        /// </summary>
        public bool AskAgain()
        {
            return !_chbDontAskAgain.Checked;
        }

        private void InitializeComponent(string pCaption, string pMessage)
        {
            // The message wraps within the box's width, which grows downwards to hold it.
            var lblMessage = new Label { Location = new Point(12, 12), Text = pMessage };
            lblMessage.Size = new Size(360, lblMessage.GetPreferredSize(new Size(360, 0)).Height);
            int top = lblMessage.Bottom + 12;
            var btnYes = new Button { DialogResult = DialogResult.Yes, Location = new Point(216, top + 28), Text = Dialogs.ButtonYes };
            var btnNo = new Button { DialogResult = DialogResult.No, Location = new Point(297, top + 28), Text = Dialogs.ButtonNo };
            _chbDontAskAgain.Top = top;
            _chbDontAskAgain.Text = Dialogs.CheckBoxDontAskAgain;

            ClientSize = new Size(384, top + 63);
            Controls.AddRange(new Control[] { lblMessage, _chbDontAskAgain, btnYes, btnNo });
            AcceptButton = btnYes;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = pCaption;
        }
    }
}
