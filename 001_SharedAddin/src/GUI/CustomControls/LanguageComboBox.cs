/*
 * Shows a list of cultures in a drop-down list. The list stays disabled until AddLanguages
 * supplies at least one culture name that CultureInfo accepts. Each accepted name becomes a
 * private item that pairs the culture's native name, which is shown and sorted, with its
 * normalized culture name, which is returned as the value; rejected names are logged and skipped.
 * After loading, the control resizes to fit the widest item plus room for the arrow, limited by
 * the space left in its parent. SetSelectedLanguage picks an item by culture name, ignoring case.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace SharedAddin.GUI.CustomControls
{
    public class LanguageComboBox : ComboBox
    {
        private const int DOWN_ARROW_WIDTH = 15;
        private const int RIGHT_PADDING = 10;
        
        private IContainer components;

        public LanguageComboBox()
        {
            InitializeComponent();
            // DropDownList blocks free-text entry, so any selection is one of the added items, and
            // SelectedValue casts it to LanguageComboBoxItem.
            DropDownStyle = ComboBoxStyle.DropDownList;
            Enabled = false;
            // Sorting uses the item text, which ToString makes the native name, so an item's index
            // depends on the other items; SetSelectedItem therefore searches by culture name.
            Sorted = true;
            DisplayMember = "CultureDescription";
            ValueMember = "CultureName";
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        /// <summary>
        /// Returns the chosen item's normalized culture name, or an empty string when nothing is
        /// selected.
        /// </summary>
        public string SelectedValue()
        {
            return SelectedItem != null ? ((LanguageComboBoxItem)SelectedItem).CultureName : string.Empty;
        }

        public void AddLanguages(string[] pCultureNames)
        {
            if (pCultureNames != null)
                AddCultureItems(pCultureNames);

            // Items from earlier calls are not cleared and still count; a null array, or names
            // that all fail, leave an empty list disabled.
            Enabled = Items.Count > Configuration.ZERO_VALUE;
            AdjustWidth();
        }

        public void SetSelectedLanguage(string pCultureName)
        {
            if (!string.IsNullOrEmpty(pCultureName))
                SetSelectedItem(pCultureName);
        }

        private void AddCultureItems(string[] pCultureNames)
        {
            foreach (string name in pCultureNames)
            {
                try
                {
                    // Unknown names make this constructor throw CultureNotFoundException, which
                    // derives from ArgumentException and is caught below, so one bad name does not
                    // stop the rest; Name holds the normalized form, e.g. "EN-us" becomes "en-US".
                    var cultureInfo = new CultureInfo(name);
                    string cultureDesc = GetFormattedCultureDescription(cultureInfo);
                    string cultureName = cultureInfo.Name;
                    Items.Add(new LanguageComboBoxItem(cultureDesc, cultureName));
                }
                catch (ArgumentException ex)
                {
                    Log.Logger.Log.Error(String.Format("Adding language item {0}", name), ex);
                }
            }
        }

        private string GetFormattedCultureDescription(CultureInfo pCultureInfo)
        {
            return pCultureInfo.NativeName;
        }

        private void AdjustWidth()
        {
            int maxItemWidth = GetMaxItemWidth();
            // This is the widest the combo may grow: parent width minus this control's left edge
            // and a 10-pixel margin, e.g. parent 300 and X 120 give 170.
            int maxComboWidth = Parent.Width - Location.X - RIGHT_PADDING;

            // With no items the measured width is 0, and both widths are left as they are.
            if (maxItemWidth > 0)
            {
                DropDownWidth = maxItemWidth;
                // Example: widest text 140 gives a drop-down width of 140 and a target of 155; a
                // width of 100 grows to min(155, 170) = 155, and a width of 200 shrinks to 155
                // without the cap being checked.
                int comboItemWidth = maxItemWidth + DOWN_ARROW_WIDTH;

                if (Width < comboItemWidth)
                    Width = Math.Min(comboItemWidth, maxComboWidth);
                else if (Width > comboItemWidth)
                    Width = comboItemWidth;
            }
        }

        private int GetMaxItemWidth()
        {
            int width = 0;

            // Each item's display text is measured in the control's font and the width truncated
            // to int; the Graphics object is disposed when the using block ends.
            using (Graphics graphics = CreateGraphics())
            {
                foreach (object item in Items)
                {
                    SizeF stringWidth = graphics.MeasureString(item.ToString(), Font);
                    if ((int)stringWidth.Width > width)
                        width = (int)stringWidth.Width;
                }
            }

            return width;
        }

        private void SetSelectedItem(string pCultureName)
        {
            for (int ndx = 0; ndx < Items.Count; ndx++)
            {
                LanguageComboBoxItem item = Items[ndx] as LanguageComboBoxItem;

                // The comparison ignores case; the first match is selected, and a name with no
                // match leaves the current selection unchanged.
                if (string.Compare(pCultureName, item.CultureName, true) == Configuration.ZERO_VALUE)
                {
                    SelectedIndex = ndx;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Bound through the DisplayMember and ValueMember strings set in the constructor, so
        /// renaming these properties also requires changing those strings.
        /// </summary>
        private class LanguageComboBoxItem
        {
            public string CultureDescription { get; private set; }
            public string CultureName { get; private set; }

            public LanguageComboBoxItem(string pCultureDescription, string pCultureName)
            {
                CultureDescription = pCultureDescription;
                CultureName = pCultureName;
            }
            public override string ToString()
            {
                return CultureDescription;
            }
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
}
