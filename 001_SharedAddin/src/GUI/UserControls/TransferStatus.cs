/*
 * A header strip for the package viewer: a label in a fixed color over a silver background image,
 * with text and layout loaded from resources under the UI culture that UIUtils sets.
 */
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Resources.GUI;
using SharedAddin.Util;

namespace SharedAddin.GUI.UserControls
{
    internal class TransferStatus : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Label lblTransferStatusHeader;

        public TransferStatus()
        {
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(TransferStatus));
            lblTransferStatusHeader = new Label();
            SuspendLayout();
            // 
            // lblTransferStatusHeader
            // 
            lblTransferStatusHeader.AccessibleDescription = null;
            lblTransferStatusHeader.AccessibleName = null;
            resources.ApplyResources(lblTransferStatusHeader, "lblTransferStatusHeader");
            lblTransferStatusHeader.BackColor = Color.Transparent;
            lblTransferStatusHeader.ForeColor = Color.FromArgb(70, 70, 70);
            lblTransferStatusHeader.Name = "lblTransferStatusHeader";
            // 
            // TransferStatus
            // 
            AccessibleDescription = null;
            AccessibleName = null;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(235, 235, 235);
            BackgroundImage = Images.TaskPaneHeaderSilver;
            Controls.Add(lblTransferStatusHeader);
            Font = null;
            Name = "TransferStatus";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
