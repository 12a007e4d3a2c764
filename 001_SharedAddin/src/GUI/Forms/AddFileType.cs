using System;
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Util;
using Dialogs = SharedAddin.Resources.GUI.Forms.Dialogs;

namespace SharedAddin.GUI.Forms
{
    /// <summary>
    /// Asks for one file extension and adds it to the list box as a client file type, unless the
    /// list already holds it.
    /// </summary>
    public class AddFileType : Form
    {
        private readonly FileTypeListBox _fileTypeListBox;
        private TextBox _tbExtension;

        public AddFileType(FileTypeListBox pFileTypeListBox)
        {
            _fileTypeListBox = pFileTypeListBox;
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());
        }

        private void AddFileType_VisibleChanged(object sender, EventArgs e)
        {
            // The same dialog is shown again for every extension, so each showing starts empty.
            if (Visible)
            {
                _tbExtension.Clear();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Extensions are kept without their dot, like the policy's file types.
            string extension = _tbExtension.Text.Trim().TrimStart('.');
            FileType fileType = null;

            if (extension.Length > Configuration.ZERO_VALUE && !_fileTypeListBox.Contains(extension, ref fileType))
            {
                _fileTypeListBox.Items.Add(new FileType(extension, FileType.LIST_ORIGIN.CLIENT));
            }
        }

        private void InitializeComponent()
        {
            var lblExtension = new Label { AutoSize = true, Location = new Point(12, 12), Text = Dialogs.AddFileTypeLabel };
            _tbExtension = new TextBox { Location = new Point(12, 34), Width = 260 };
            var btnOK = new Button { DialogResult = DialogResult.OK, Location = new Point(116, 68), Text = Dialogs.ButtonOK };
            var btnCancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(197, 68), Text = Dialogs.ButtonCancel };
            btnOK.Click += btnOK_Click;
            VisibleChanged += AddFileType_VisibleChanged;

            ClientSize = new Size(284, 103);
            Controls.AddRange(new Control[] { lblExtension, _tbExtension, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Dialogs.AddFileTypeCaption;
        }
    }
}
