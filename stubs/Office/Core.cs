// Stand-in for the Office shared library (Microsoft.Office.Core): command bars, the ribbon
// interfaces and the language settings, only as far as the add-in calls them. OfficeStandIn
// (ModelCommandBars.cs, ModelRibbon.cs) implements them in memory.
using System.Collections;

namespace Microsoft.Office.Core
{
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);
    public delegate void _CommandBarsEvents_OnUpdateEventHandler();

    public interface CommandBars : IEnumerable
    {
        CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
        CommandBar this[object Index] { get; }
        int Count { get; }
        event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;
    }

    public interface CommandBar
    {
        void Delete();
        bool BuiltIn { get; }
        CommandBarControls Controls { get; }
        bool Enabled { get; set; }
        int Left { get; set; }
        string Name { get; }
        MsoBarPosition Position { get; set; }
        int RowIndex { get; set; }
        int Top { get; set; }
        bool Visible { get; set; }
    }

    public interface CommandBarControls : IEnumerable
    {
        CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
        CommandBarControl this[object Index] { get; }
        int Count { get; }
    }

    public interface CommandBarControl
    {
        void Delete();
        string Caption { get; set; }
        bool Enabled { get; set; }
        string Tag { get; set; }
        string TooltipText { get; set; }
        bool Visible { get; set; }
        int Width { get; set; }
    }

    public interface CommandBarButton : CommandBarControl
    {
        stdole.IPictureDisp Mask { get; set; }
        stdole.IPictureDisp Picture { get; set; }
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarComboBox : CommandBarControl
    {
        void AddItem(string Text, object Index);
        int ListIndex { get; set; }
        event _CommandBarComboBoxEvents_ChangeEventHandler Change;
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        object Context { get; }
        string Id { get; }
        string Tag { get; }
    }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }

    /// <summary>
    /// Only the UI and help values exist in this stub; Office's MsoAppLanguageID has more, such as
    /// msoLanguageIDInstall (1).
    /// </summary>
    public enum MsoAppLanguageID { msoLanguageIDUI = 2, msoLanguageIDHelp = 3 }

    /// <summary>
    /// Office also has msoBarPopup (5) and msoBarMenuBar (6), which this stub leaves out.
    /// </summary>
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4 }

    public enum MsoControlType { msoControlButton = 1, msoControlComboBox = 4, msoControlPopup = 10 }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    /// <summary>
    /// Office's enum also has NoChange (1) and NoVertical (3), which this stub leaves out.
    /// </summary>
    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoHorizontal = 2
    }
}
