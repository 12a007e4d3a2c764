/*
 * Supplies the Outlook 2010 color scheme values for the add-in's themed controls, choosing among
 * blue, silver and black. Each public property switches on the base class field _officeTheme and
 * returns the matching readonly color or header image declared below. The constructor hands the
 * base class the owning control, SILVER as the default scheme, and the registry key path and value
 * name defined here. Anything other than BLUE or SILVER falls to the default branch, so black
 * covers every remaining value, not only an explicit black setting.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using SharedAddin.Util;

namespace SharedAddin.GUI
{
  /// <summary>
  /// Outlook 2010 and later version of office theme that implements
  /// office theme specific properties to support the silver, black, and 
  /// blue color schemes.
  /// </summary>
  internal sealed class Outlook2010Theme : AbstractTheme
  {
    #region Registry Path Definitions

    /// <summary>
    /// Path to the registry key that contains the Office 14.0 theme information.
    /// </summary>
    private const string OFFICE_THEME_REG_KEY_PATH = @"Software\Microsoft\Office\14.0\Common";
    /// <summary>
    /// Name of the value under OFFICE_THEME_REG_KEY_PATH; both strings are passed unchanged to the
    /// base constructor.
    /// </summary>
    private const string OFFICE_THEME_REG_SETTING_NAME = @"Theme";

    #endregion

    #region Colors

    /// <summary>
    /// Each visual element has three colors, one per scheme, and the switch in the matching
    /// property picks one; when adding a scheme, add a field here and a case in every property.
    /// </summary>
    private readonly Color BLUE_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(0x69, 0x9e, 0xe0);
    private readonly Color SILVER_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(0xb0, 0xb0, 0xb0);
    /// <summary>
    /// Used for any theme value that is not BLUE or SILVER, because black is the default branch of
    /// the switch.
    /// </summary>
    private readonly Color BLACK_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(0xfd, 0x8b, 0x11);

    private readonly Color BLUE_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(0xff, 0xff, 0xff);
    private readonly Color SILVER_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(0xff, 0xff, 0xff);
    /// <summary>
    /// All three schemes use the same white progress meter background, so this property's result
    /// does not depend on the theme.
    /// </summary>
    private readonly Color BLACK_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(0xff, 0xff, 0xff);

    private readonly Color BLUE_THEME_FOREGROUND_COLOR = Color.FromArgb(0x00, 0x00, 0x00);
    private readonly Color SILVER_THEME_FOREGROUND_COLOR = Color.FromArgb(0x00, 0x00, 0x00);
    /// <summary>
    /// Black is the only scheme with white text; blue and silver both use black.
    /// </summary>
    private readonly Color BLACK_THEME_FOREGROUND_COLOR = Color.FromArgb(0xff, 0xff, 0xff);

    /// <summary>
    /// Worked example: with _officeTheme set to BLUE, ThemeBackgroundColor returns RGB(200, 216,
    /// 234).
    /// </summary>
    private readonly Color BLUE_THEME_BACKGROUND_COLOR = Color.FromArgb(0xc8, 0xd8, 0xea);
    private readonly Color SILVER_THEME_BACKGROUND_COLOR = Color.FromArgb(0xe4, 0xe8, 0xec);
    /// <summary>
    /// Mid grey background, which pairs with the white foreground, header label and link colors of
    /// the black scheme.
    /// </summary>
    private readonly Color BLACK_THEME_BACKGROUND_COLOR = Color.FromArgb(0x70, 0x70, 0x70);

    private readonly Color BLUE_THEME_HEADER_LABEL_COLOR = Color.FromArgb(0x00, 0x33, 0x99);
    private readonly Color SILVER_THEME_HEADER_LABEL_COLOR = Color.FromArgb(0x46, 0x46, 0x46);
    private readonly Color BLACK_THEME_HEADER_LABEL_COLOR = Color.FromArgb(0xff, 0xff, 0xff);

    private readonly Color BLUE_THEME_LINK_LABEL_COLOR = Color.FromArgb(0x00, 0x00, 0xff);
    private readonly Color SILVER_THEME_LINK_LABEL_COLOR = Color.FromArgb(0x00, 0x00, 0xff);
    private readonly Color BLACK_THEME_LINK_LABEL_COLOR = Color.FromArgb(0xff, 0xff, 0xff);

    #endregion

    #region Images

    /// <summary>
    /// Images come from the shared resources, and the same instance is returned on every call, so
    /// callers should not dispose them.
    /// </summary>
    private readonly Image BLUE_THEME_HEADER_BACKGROUND_IMAGE = Resources.GUI.Images.TaskPaneHeaderBlue;
    private readonly Image SILVER_THEME_HEADER_BACKGROUND_IMAGE = Resources.GUI.Images.TaskPaneHeaderSilver;
    private readonly Image BLACK_THEME_HEADER_BACKGROUND_IMAGE = Resources.GUI.Images.TaskPaneHeaderBlack;

    #endregion


    #region Properties

    /// <summary>
    /// Progress bar fill color; silver returns RGB(176, 176, 176).
    /// </summary>
    public override Color ThemeProgressMeterForeColor
    {
      get
      {
        // _officeTheme belongs to the base class; every getter reads it on each call, so a change
        // to it shows up the next time a property is read.
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_PROGRESS_METER_FORECOLOR;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_PROGRESS_METER_FORECOLOR;
          // Any value besides BLUE or SILVER lands here and returns the black scheme color.
          default: // black is default
            return BLACK_THEME_PROGRESS_METER_FORECOLOR;
        }
      }
    }

    public override Color ThemeProgressMeterBackColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_PROGRESS_METER_BACKCOLOR;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_PROGRESS_METER_BACKCOLOR;
          default: // black is default
            return BLACK_THEME_PROGRESS_METER_BACKCOLOR;
        }
      }
    }

    /// <summary>
    /// Picks the task pane header image, the only property that returns an Image instead of a
    /// Color.
    /// </summary>
    public override Image ThemeHeaderBackgroundImage
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_HEADER_BACKGROUND_IMAGE;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_HEADER_BACKGROUND_IMAGE;
          default: // black is default
            return BLACK_THEME_HEADER_BACKGROUND_IMAGE;
        }
      }
    }

    public override Color ThemeHeaderLabelColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_HEADER_LABEL_COLOR;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_HEADER_LABEL_COLOR;
          default: // black is default
            return BLACK_THEME_HEADER_LABEL_COLOR;
        }
      }
    }

    /// <summary>
    /// Office 2010 theme background color based on the specified outlook theme.
    /// </summary>
    public override Color ThemeBackgroundColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_BACKGROUND_COLOR;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_BACKGROUND_COLOR;
          default: // black is default
            return BLACK_THEME_BACKGROUND_COLOR;
        }
      }
    }

    /// <summary>
    /// Office 2010 theme foreground color based on the specified outlook theme.
    /// </summary>
    public override Color ThemeForegroundColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_FOREGROUND_COLOR;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_FOREGROUND_COLOR;
          default: // black is default
            return BLACK_THEME_FOREGROUND_COLOR;
        }
      }
    }

    /// <summary>
    /// Blue and silver both return pure blue for links, while black returns white so links stay
    /// readable on the grey background.
    /// </summary>
    public override Color ThemeLinkLabelColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_LINK_LABEL_COLOR;
          case OFFICE_THEME.SILVER:
            return SILVER_THEME_LINK_LABEL_COLOR;
          default: // black is default
            return BLACK_THEME_LINK_LABEL_COLOR;
        }
      }
    }
    #endregion

    /// <summary>
    /// Creates an Office 2010 theme for the control.
    /// </summary>
    /// <param name="pControl">Control to subscribe to theme change events.</param>
    public Outlook2010Theme(Control pControl)
      : base(pControl, OFFICE_THEME.SILVER, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME)
    {
      // Writes the choice of this theme class to the log at info level, after the base constructor
      // has run.
      Log.Logger.Log.Info("Using Outlook 2010 theme");
    }
  }
}
