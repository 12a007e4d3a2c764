/*
 * Shows a message, a help link and OK in a dialog whose height follows the wrapped message. Show
 * runs it modally through the add-in's sync context, and a link click hands the stored URL to
 * HelpGuide.
 */
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Util;
using Dialogs = SharedAddin.Resources.GUI.Forms.Dialogs;

namespace SharedAddin.GUI.Forms
{
    /// <summary>
    /// A message with a link below it that opens a help guide page.
    /// </summary>
    public class MessageBoxLink : Form
    {
        private readonly string _url;

        public MessageBoxLink(string pMessage, string pCaption, string pLinkText, string pUrl)
        {
            _url = pUrl;
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent(pMessage, pCaption, pLinkText));
        }

        /// <summary>
        /// Shows the message modally on the add-in's UI thread.
        /// </summary>
        public new DialogResult Show()
        {
            var result = DialogResult.Cancel;
            // Send waits until the delegate has run, so the result read below is the dialog's own
            // answer.
            Addin.SyncContext.Send(delegate { result = ShowDialog(); }, null);
            return result;
        }

        private void lnkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            HelpGuide.LaunchHelpGuide(_url);
        }

        /// <summary>
        /// Worked example: a message 40 pixels high ends at 52, so the link sits at 64, OK at 92,
        /// and the client area is 127 high.
        /// </summary>
        private void InitializeComponent(string pMessage, string pCaption, string pLinkText)
        {
            // The message wraps within the box's width, which grows downwards to hold it.
            var lblMessage = new Label { Location = new Point(12, 12), Text = pMessage };
            lblMessage.Size = new Size(360, lblMessage.GetPreferredSize(new Size(360, 0)).Height);
            int top = lblMessage.Bottom + 12;
            var lnkHelp = new LinkLabel { AutoSize = true, Location = new Point(12, top), Text = pLinkText };
            var btnOK = new Button { DialogResult = DialogResult.OK, Location = new Point(297, top + 28), Text = Dialogs.ButtonOK };
            lnkHelp.LinkClicked += lnkHelp_LinkClicked;

            ClientSize = new Size(384, top + 63);
            Controls.AddRange(new Control[] { lblMessage, lnkHelp, btnOK });
            AcceptButton = btnOK;
            CancelButton = btnOK;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = pCaption;
        }
    }
}
