/*
 * Shows a fixed-size dialog with the product name, the executing assembly's version and one OK
 * button.
 */
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Util;
using Dialogs = SharedAddin.Resources.GUI.Forms.Dialogs;

namespace SharedAddin.GUI.Forms
{
    /// <summary>
    /// Shows the add-in's name and the version of SharedAddin. One instance is kept by its owner
    /// and shown modally again on every click.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());
        }

        /// <summary>
        /// One button is both the accept and the cancel button, so Enter and Esc both close the
        /// dialog with OK.
        /// </summary>
        private void InitializeComponent()
        {
            var lblProduct = new Label { AutoSize = true, Location = new Point(12, 12), Text = Dialogs.AboutBoxProduct };
            var lblVersion = new Label
            {
                AutoSize = true,
                Location = new Point(12, 36),
                Text = string.Format(Dialogs.AboutBoxVersion, Assembly.GetExecutingAssembly().GetName().Version)
            };
            var btnOK = new Button { DialogResult = DialogResult.OK, Location = new Point(197, 68), Text = Dialogs.ButtonOK };

            ClientSize = new Size(284, 103);
            Controls.AddRange(new Control[] { lblProduct, lblVersion, btnOK });
            AcceptButton = btnOK;
            CancelButton = btnOK;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Resources.GUI.Images.MailExpress;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Dialogs.AboutBoxCaption;
        }
    }
}
