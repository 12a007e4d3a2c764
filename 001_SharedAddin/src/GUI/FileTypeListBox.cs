/*
 * Shows the allowed file-type extensions. It merges the user's saved client list with the server's
 * list when server policy enforces file types. Each entry is a FileType that records whether it
 * came from the client, the server or both; server-enforced entries are painted on a grey
 * background and cannot be removed. Initialize must run first, because it fetches the policy
 * singletons that the other methods lock on and creates the add dialog. LoadItems rebuilds the
 * list, AddItem opens that dialog unless the client-side limit is reached, and RemoveItem deletes
 * the selected entries that the server does not enforce.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SharedAddin.GUI.Forms;
using SharedAddin.Resources.GUI.CustomControls;
using SharedAddin.Settings;

namespace SharedAddin.GUI
{
    public class FileTypeListBox : ListBox
    {
        private const int MAX_FILE_TYPES = 50;

        private ClientPolicy _clientPolicy;
        private ServerPolicy _serverPolicy;
        private AddFileType _frmFileType;
        
        private IContainer components;

        public FileTypeListBox()
        {
            InitializeComponent();
            DisplayMember = "Extension";
            ValueMember = "Extension";
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        public void Initialize()
        {
            _clientPolicy = ClientPolicy.Instance;
            _serverPolicy = ServerPolicy.Instance;

            // SynchronizationContext.Send runs the delegate synchronously on the context's thread,
            // so the form is created there and _frmFileType is set before Initialize continues.
            SendOrPostCallback sendOrPostCallback = delegate
                                                    {
                                                        _frmFileType = new AddFileType(this);
                                                    };

            Addin.SyncContext.Send(sendOrPostCallback, null);

            DrawItem += FileTypeListBox_DrawItem;
        }

        public void LoadItems()
        {
            // Client entries are added first, so a server extension that is already present is
            // found by Contains and marked BOTH instead of being added twice.
            Items.Clear();

            lock (_clientPolicy)
            {
                AddItems(_clientPolicy.SavedSettings.FileTypes, FileType.LIST_ORIGIN.CLIENT);
            }

            lock (_serverPolicy)
            {
                // The server list is merged only when usage is based on policy and file types are
                // enabled; otherwise only client entries appear.
                if (FileTypesEnforcedByServer())
                    AddItems(_serverPolicy.Settings.FileTypes, FileType.LIST_ORIGIN.SERVER);
            }
        }

        public void AddItem()
        { 
            string[] extensions = GetClientSideExtensions();
            // Counts entries whose origin is CLIENT or BOTH, not server-only ones: 49 such entries
            // plus 10 server-only entries still open the dialog, while 50 show the limit message.
            if (extensions.Length >= MAX_FILE_TYPES)
            {
                OutlookMessageBox.ShowModal(Resources.GUI.CustomControls.FileTypeListBox.FileTypeLimitExceededMessage, Resources.GUI.CustomControls.FileTypeListBox.FileTypeLimitExceededCaption,MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                _frmFileType.ShowDialog();
            }
        }

        public void RemoveItem()
        {
            lock (_serverPolicy)
            {
                // Server-enforced entries are taken out of the selection first, so the loop below
                // cannot delete them.
                DeselectServerDefinedFileTypes();
            }

            // Removing an item also drops it from the selection, so each pass shrinks
            // SelectedItems until the loop ends.
            while (SelectedItems.Count > Configuration.ZERO_VALUE)
                Items.Remove(SelectedItem);
        }

        /// <summary>
        /// Matches with case ignored through CompareTo(string); on a match the item is written to
        /// pFileType, otherwise pFileType is left unchanged and false is returned.
        /// </summary>
        public bool Contains(string pExtension, ref FileType pFileType)
        {
            foreach (FileType fileType in Items)
            {
                if (fileType.CompareTo(pExtension) == Configuration.ZERO_VALUE)
                {
                    pFileType = fileType;
                    return true;
                }
            }

            return false;
        }

        public string[] GetExtensions()
        {
            IEnumerable<string> extensions = from FileType item in Items select item.Extension;
            return extensions.ToArray();
        }

        public string[] GetClientSideExtensions()
        {
            IEnumerable<string> extensions = from FileType item in Items where item.Origin != FileType.LIST_ORIGIN.SERVER select item.Extension;
            return extensions.ToArray();
        }

        private void AddItems(string[] pExtensionList, FileType.LIST_ORIGIN pListOrigin)
        {
            FileType fileType = null;

            if (pExtensionList != null)
            {
                foreach (string extension in pExtensionList)
                {
                    // Example: ".pdf" in both the client and server lists gives a single entry
                    // whose origin is BOTH.
                    if (!Contains(extension, ref fileType))
                        Items.Add(new FileType(extension, pListOrigin));
                    else
                        fileType.Origin = FileType.LIST_ORIGIN.BOTH;
                }
            }
        }

        private void FileTypeListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            Brush brush = Brushes.Black;
            e.DrawBackground();

            // WinForms passes -1 when there is no item to draw, so only the background and focus
            // rectangle are painted.
            if (e.Index >= 0)
            {
                FileType listItem = Items[e.Index] as FileType;

                if (listItem != null)
                {
                    FileTypeListBox_DrawItemHelper(listItem, e, ref brush);
                    e.Graphics.DrawString(listItem.Extension, e.Font, brush, e.Bounds, StringFormat.GenericDefault);
                }
            }

            e.DrawFocusRectangle();
        }

        private void FileTypeListBox_DrawItemHelper(FileType pFileType, DrawItemEventArgs e, ref Brush pBrush)
        {
            lock (_serverPolicy)
            {
                // Server-enforced entries keep black text on light grey even when selected; other
                // selected entries get white text over the highlight that DrawBackground painted.
                if (ExtensionEnforcedByServer(pFileType.Extension))
                {
                    pBrush = Brushes.Black;
                    e.Graphics.FillRectangle(Brushes.LightGray, e.Bounds);
                }
                else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    pBrush = Brushes.White;
                }
            }
        }

        private void DeselectServerDefinedFileTypes()
        {
            // Walks backwards so that removing an entry from the selection does not shift the
            // positions still to be visited.
            for (int ndx = SelectedItems.Count - 1; ndx >= Configuration.ZERO_VALUE; ndx--)
            {
                if (ExtensionEnforcedByServer(((FileType)(SelectedItems[ndx])).Extension))
                    SelectedIndices.Remove(Items.IndexOf(SelectedItems[ndx]));
            }
        }

        private bool ExtensionEnforcedByServer(string pExtension)
        {
            string[] fileTypes = _serverPolicy.Settings.FileTypes;

            // Enumerable.Contains uses default string equality, an exact case-sensitive match
            // against the server array, unlike the case-insensitive FileType comparisons.
            return (FileTypesEnforcedByServer() && fileTypes != null && fileTypes.Contains(pExtension));
        }

        private bool FileTypesEnforcedByServer()
        {
            return (_serverPolicy.Settings.UsageRequired == USAGE_REQUIRED.BASED_ON_POLICY && _serverPolicy.Settings.FileTypeEnabled);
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
            this.components = new System.ComponentModel.Container();
        }
    }

    /// <summary>
    /// Extension is fixed after construction, while Origin can be set so that AddItems can raise it
    /// to BOTH; both CompareTo overloads ignore case, so ".PDF" against ".pdf" gives 0.
    /// </summary>
    public class FileType : IComparable<FileType>, IComparable<string>
    {
        public enum LIST_ORIGIN { CLIENT, SERVER, BOTH };

        public FileType(string pExtension, LIST_ORIGIN pOrigin)
        {
            Extension = pExtension;
            Origin = pOrigin;
        }

        public string Extension { get; private set; }
        public LIST_ORIGIN Origin { get; set; }

        public int CompareTo(FileType pOther)
        {
            return string.Compare(Extension, pOther.Extension, true);
        }

        public int CompareTo(string pOther)
        {
            return string.Compare(Extension, pOther, true);
        }
    }
}
