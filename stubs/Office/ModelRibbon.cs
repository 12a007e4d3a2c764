// Stand-in for Office's side of the ribbon (the IRibbonUI an add-in gets in its onLoad callback and
// the IRibbonControl passed to its callbacks) and for VSTO custom task panes, shown as a real
// window under the Outlook stand-in.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace OfficeStandIn
{
    /// <summary>
    /// Keeps the invalidations an add-in asks for; "*" stands for Invalidate().
    /// </summary>
    public class RibbonUI : IRibbonUI
    {
        private readonly List<string> _invalidated = new List<string>();

        public RibbonUI(string pRibbonId)
        {
            RibbonId = pRibbonId;
        }

        /// <summary>
        /// A control id, or "*", was invalidated: Office asks its callbacks again.
        /// </summary>
        public event Action<string> Invalidated;

        public string RibbonId { get; private set; }
        public int InvalidationCount { get; private set; }

        public void Invalidate()
        {
            Record("*");
        }

        public void InvalidateControl(string pControlID)
        {
            Record(pControlID);
        }

        /// <summary>
        /// The controls invalidated since the last call.
        /// </summary>
        public List<string> TakeInvalidated()
        {
            lock (_invalidated)
            {
                var invalidated = new List<string>(_invalidated);
                _invalidated.Clear();
                return invalidated;
            }
        }

        private void Record(string pControlID)
        {
            lock (_invalidated)
            {
                InvalidationCount++;
                if (!_invalidated.Contains(pControlID))
                {
                    _invalidated.Add(pControlID);
                }
            }
            if (Invalidated != null)
            {
                Invalidated(pControlID);
            }
        }
    }

    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string pId, string pTag, object pContext)
        {
            Id = pId;
            Tag = pTag;
            Context = pContext;
        }

        public object Context { get; private set; }
        public string Id { get; private set; }
        public string Tag { get; private set; }
    }

    public class TaskPaneList : CustomTaskPaneCollection
    {
        private readonly List<TaskPane> _panes = new List<TaskPane>();

        public IList<TaskPane> Panes { get { return _panes; } }

        public CustomTaskPane Add(UserControl pControl, string pTitle, object pWindow)
        {
            var pane = new TaskPane(pControl, pTitle, pWindow);
            _panes.Add(pane);
            return pane;
        }
    }

    /// <summary>
    /// A visible pane is a window holding the add-in's control; closing the window hides the pane.
    /// </summary>
    public class TaskPane : CustomTaskPane
    {
        private readonly Form _window;

        internal TaskPane(UserControl pControl, string pTitle, object pWindow)
        {
            Control = pControl;
            Title = pTitle;
            Window = pWindow;
            Width = 250;
            Height = 400;
            _window = new Form { Text = pTitle, ShowInTaskbar = false };
            pControl.Dock = DockStyle.Fill;
            _window.Controls.Add(pControl);
            _window.FormClosing += delegate(object pSender, FormClosingEventArgs pArgs)
            {
                if (pArgs.CloseReason == CloseReason.UserClosing)
                {
                    pArgs.Cancel = true;
                    Visible = false;
                }
            };
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; private set; }
        public string Title { get; private set; }
        public object Window { get; private set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }

        public bool Visible
        {
            get { return _window.Visible; }
            set
            {
                if (_window.Visible == value)
                {
                    return;
                }
                if (value)
                {
                    _window.Size = new System.Drawing.Size(Width, Height);
                    _window.Show();
                }
                else
                {
                    _window.Hide();
                }
                if (VisibleChanged != null)
                {
                    VisibleChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
