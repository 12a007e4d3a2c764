// Stand-in for Office command bars (the toolbars of Outlook 2003 windows): each explorer and
// inspector keeps the bars and controls an add-in adds; the host lists them and clicks buttons
// (Click) or picks combo box entries (Change) for the user.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    public class CommandBarList : CommandBars
    {
        private readonly OutlookApplication _application;
        private readonly List<Bar> _bars = new List<Bar>();

        internal CommandBarList(OutlookApplication pApplication, params string[] pBuiltInBars)
        {
            _application = pApplication;
            foreach (var name in pBuiltInBars)
            {
                _bars.Add(new Bar(this, name, true));
            }
        }

        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        public int Count { get { return _bars.Count; } }
        public IList<Bar> Bars { get { return _bars; } }
        internal OutlookApplication Application { get { return _application; } }

        public CommandBar this[object pIndex]
        {
            get
            {
                if (pIndex is string)
                {
                    var bar = _bars.Find(b => b.Name.Equals((string)pIndex, StringComparison.OrdinalIgnoreCase));
                    if (bar == null)
                    {
                        throw OutlookApplication.NotFound("command bar " + pIndex);
                    }
                    return bar;
                }
                return _bars[Convert.ToInt32(pIndex) - 1];
            }
        }

        public CommandBar Add(object pName, object pPosition, object pMenuBar, object pTemporary)
        {
            // pMenuBar and pTemporary are ignored here. Office deletes a temporary bar when the
            // application closes, but this stub keeps it.
            var bar = new Bar(this, pName as string ?? "Custom " + (_bars.Count + 1), false);
            if (pPosition is MsoBarPosition)
            {
                bar.Position = (MsoBarPosition)pPosition;
            }
            _bars.Add(bar);
            return bar;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Bar>(_bars).GetEnumerator();
        }

        internal void Remove(Bar pBar)
        {
            _bars.Remove(pBar);
        }

        internal void RaiseOnUpdate()
        {
            _application.Raise("CommandBars.OnUpdate", OnUpdate);
        }
    }

    public class Bar : CommandBar
    {
        private readonly CommandBarList _owner;
        private bool _visible;
        private MsoBarPosition _position = MsoBarPosition.msoBarTop;

        internal Bar(CommandBarList pOwner, string pName, bool pBuiltIn)
        {
            _owner = pOwner;
            Name = pName;
            BuiltIn = pBuiltIn;
            Enabled = true;
            _visible = pBuiltIn;
            ControlList = new ControlList(pOwner.Application);
        }

        public string Name { get; private set; }
        public bool BuiltIn { get; private set; }
        public bool Enabled { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int RowIndex { get; set; }
        public ControlList ControlList { get; private set; }
        public CommandBarControls Controls { get { return ControlList; } }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                var changed = _visible != value;
                _visible = value;
                if (changed)
                {
                    _owner.RaiseOnUpdate();
                }
            }
        }

        public MsoBarPosition Position
        {
            get { return _position; }
            set
            {
                var changed = _position != value;
                _position = value;
                if (changed)
                {
                    _owner.RaiseOnUpdate();
                }
            }
        }

        public void Delete()
        {
            // A built-in bar is removed here like any other, whereas Office fails when Delete is
            // called on a built-in command bar.
            _owner.Remove(this);
        }
    }

    public class ControlList : CommandBarControls
    {
        private readonly OutlookApplication _application;
        private readonly List<BarControl> _controls = new List<BarControl>();

        internal ControlList(OutlookApplication pApplication)
        {
            _application = pApplication;
        }

        public int Count { get { return _controls.Count; } }
        public IList<BarControl> Items { get { return _controls; } }
        public CommandBarControl this[object pIndex] { get { return _controls[Convert.ToInt32(pIndex) - 1]; } }

        public CommandBarControl Add(object pType, object pId, object pParameter, object pBefore, object pTemporary)
        {
            // pId, pParameter and pTemporary are ignored. Every type other than combo box and
            // popup gives a plain button here, whereas Office builds a control of the type asked
            // for (an edit box for msoControlEdit, for example) or a copy of the built-in control
            // that pId names.
            var type = pType is MsoControlType ? (MsoControlType)pType : MsoControlType.msoControlButton;
            BarControl control;
            switch (type)
            {
                case MsoControlType.msoControlComboBox:
                    control = new ComboBoxControl(_application, this);
                    break;
                case MsoControlType.msoControlPopup:
                    control = new PopupControl(_application, this);
                    break;
                default:
                    control = new ButtonControl(_application, this);
                    break;
            }
            if (pBefore is int && (int)pBefore >= 1 && (int)pBefore <= _controls.Count)
            {
                _controls.Insert((int)pBefore - 1, control);
            }
            else
            {
                _controls.Add(control);
            }
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<BarControl>(_controls).GetEnumerator();
        }

        internal void Remove(BarControl pControl)
        {
            _controls.Remove(pControl);
        }
    }

    public abstract class BarControl : CommandBarControl
    {
        private readonly ControlList _owner;

        protected BarControl(OutlookApplication pApplication, ControlList pOwner)
        {
            Application = pApplication;
            _owner = pOwner;
            Caption = string.Empty;
            Tag = string.Empty;
            TooltipText = string.Empty;
            Enabled = true;
            Visible = true;
        }

        protected OutlookApplication Application { get; private set; }
        public abstract string Kind { get; }
        public string Caption { get; set; }
        public bool Enabled { get; set; }
        public string Tag { get; set; }
        public string TooltipText { get; set; }
        public bool Visible { get; set; }
        public int Width { get; set; }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }

    public class ButtonControl : BarControl, CommandBarButton
    {
        internal ButtonControl(OutlookApplication pApplication, ControlList pOwner)
            : base(pApplication, pOwner)
        {
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public override string Kind { get { return "button"; } }
        public stdole.IPictureDisp Mask { get; set; }
        public stdole.IPictureDisp Picture { get; set; }

        /// <summary>
        /// The user clicks the button.
        /// </summary>
        public void Execute()
        {
            Application.Raise("CommandBarButton.Click", Click, this, false);
        }
    }

    public class ComboBoxControl : BarControl, CommandBarComboBox
    {
        private readonly List<string> _entries = new List<string>();

        internal ComboBoxControl(OutlookApplication pApplication, ControlList pOwner)
            : base(pApplication, pOwner)
        {
        }

        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        public override string Kind { get { return "combobox"; } }
        public int ListIndex { get; set; }
        public IList<string> Entries { get { return _entries; } }

        public void AddItem(string pText, object pIndex)
        {
            if (pIndex is int && (int)pIndex >= 1 && (int)pIndex <= _entries.Count)
            {
                _entries.Insert((int)pIndex - 1, pText);
            }
            else
            {
                _entries.Add(pText);
            }
        }

        /// <summary>
        /// The user picks entry pIndex (from 1).
        /// </summary>
        public void Choose(int pIndex)
        {
            if (pIndex < 1 || pIndex > _entries.Count)
            {
                throw new ArgumentOutOfRangeException("pIndex", string.Format("the combo box has {0} entries", _entries.Count));
            }
            ListIndex = pIndex;
            Application.Raise("CommandBarComboBox.Change", Change, this);
        }
    }

    public class PopupControl : BarControl, CommandBarPopup
    {
        internal PopupControl(OutlookApplication pApplication, ControlList pOwner)
            : base(pApplication, pOwner)
        {
            ControlList = new ControlList(pApplication);
        }

        public override string Kind { get { return "popup"; } }
        public ControlList ControlList { get; private set; }
        public CommandBarControls Controls { get { return ControlList; } }
    }
}
