/*
 * Fixed blue palette for Outlook 2003. It passes no registry path, so the base class reads no
 * setting, starts no monitor and keeps BLUE. Each property returns a constant field.
 */
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Log;
using SharedAddin.Resources.GUI;

namespace SharedAddin.GUI
{
  internal sealed class Outlook2003Theme : AbstractTheme
  {
    public override Color ThemeProgressMeterForeColor         { get { return BLUE_THEME_PROGRESS_METER_FORECOLOR; } }
    public override Color ThemeProgressMeterBackColor         { get { return BLUE_THEME_PROGRESS_METER_BACKCOLOR; } }    
    public override Image ThemeHeaderBackgroundImage          { get { return BLUE_THEME_HEADER_BACKGROUND_IMAGE; } }
    public override Color ThemeHeaderLabelColor               { get { return BLUE_THEME_HEADER_LABEL_COLOR; } }
    public override Color ThemeBackgroundColor                { get { return BLUE_THEME_BACKGROUND_COLOR; } }
    public override Color ThemeForegroundColor                { get { return BLUE_THEME_FOREGROUND_COLOR; } }
    public override Color ThemeLinkLabelColor                 { get { return BLUE_THEME_LINK_LABEL_COLOR; } }

    /// <summary>
    /// C# runs these field initializers before the base constructor, so the colors are already set
    /// when AbstractTheme's constructor reads them through the overridden properties.
    /// </summary>
    private readonly Color BLUE_THEME_PROGRESS_METER_FORECOLOR  = Color.FromArgb(105, 158, 224);
    private readonly Color BLUE_THEME_PROGRESS_METER_BACKCOLOR  = Color.FromArgb(255, 255, 255);
    private readonly Color BLUE_THEME_FOREGROUND_COLOR          = Color.FromArgb(0, 0, 0);
    private readonly Color BLUE_THEME_BACKGROUND_COLOR          = Color.FromArgb(189, 219, 255);
    private readonly Color BLUE_THEME_HEADER_LABEL_COLOR        = Color.FromArgb(0, 51, 153);
    private readonly Color BLUE_THEME_LINK_LABEL_COLOR          = Color.FromArgb(0, 0, 255);

    private readonly Image BLUE_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderBlue;

    /// <summary>
    /// By the time this line logs, the base constructor has already styled the control tree.
    /// </summary>
    public Outlook2003Theme(Control pControl)
      : base(pControl, OFFICE_THEME.BLUE, null, null)
    {
      Logger.Log.Info("Using Outlook 2003 theme");
    }
  }
}
