using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Util;
using Dialogs = SharedAddin.Resources.GUI.Forms.Dialogs;

namespace SharedAddin.GUI.Controls
{
    /// <summary>
    /// A wait message with a Cancel button, shown modally while work runs elsewhere; the worker's
    /// owner hides it when the work ends, and Cancel closes it sooner.
    /// </summary>
    public class MessageBoxCancel : Form
    {
        private Label _lblMessage;

        public MessageBoxCancel()
        {
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());
        }

        public void SetCaption(string pCaption)
        {
            Text = pCaption;
        }

        public void SetMessage(string pMessage)
        {
            _lblMessage.Text = pMessage;
        }

        /// <summary>
        /// Hiding a modal window ends its ShowDialog on Windows; Mono's modal loop runs on until a
        /// dialog result is set, so the owner's hide sets one (not Cancel, which is the user's).
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible && Modal && DialogResult == DialogResult.None)
            {
                DialogResult = DialogResult.Abort;
            }
        }

        private void InitializeComponent()
        {
            _lblMessage = new Label { AutoEllipsis = true, Location = new Point(12, 12), Size = new Size(360, 40) };
            var btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(297, 60), Text = Dialogs.ButtonCancel };

            ClientSize = new Size(384, 95);
            Controls.AddRange(new Control[] { _lblMessage, btnCancel });
            CancelButton = btnCancel;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
