using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using SharedAddin.Util;

namespace SharedAddin.GUI
{
  /// <summary>
  /// Outlook 2007 and later version of office theme that implements
  /// office theme specific properties to support the silver and blue 
  /// color schemes.
  /// </summary>
  internal sealed class Outlook2007Theme : AbstractTheme
  {
    #region Registry Path Definitions

    /// <summary>
    /// Path to the registry key that contains the Office 12.0 theme information.
    /// </summary>
    private const string OFFICE_THEME_REG_KEY_PATH = @"Software\Microsoft\Office\12.0\Common";
    /// <summary>
    /// The base class reads the colour scheme from this value under the Office 12.0 key above.
    /// </summary>
    private const string OFFICE_THEME_REG_SETTING_NAME = @"Theme";

    #endregion

    #region Colors

    /// <summary>
    /// Each colour pair is indexed by scheme. Both progress meter back colours and both link
    /// colours are identical, so only the fore colour differs between schemes here.
    /// </summary>
    private readonly Color BLUE_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(0x69, 0x9e, 0xe0);
    private readonly Color SILVER_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(0xb0, 0xb0, 0xb0);

    private readonly Color BLUE_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(0xff, 0xff, 0xff);
    private readonly Color SILVER_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(0xff, 0xff, 0xff);

    private readonly Color BLUE_THEME_FOREGROUND_COLOR = Color.FromArgb(0x00, 0x00, 0x00);
    private readonly Color SILVER_THEME_FOREGROUND_COLOR = Color.FromArgb(0x00, 0x00, 0x00);

    private readonly Color BLUE_THEME_BACKGROUND_COLOR = Color.FromArgb(0xbd, 0xdb, 0xff);
    private readonly Color SILVER_THEME_BACKGROUND_COLOR = Color.FromArgb(0xeb, 0xeb, 0xeb);

    private readonly Color BLUE_THEME_HEADER_LABEL_COLOR = Color.FromArgb(0x00, 0x33, 0x99);
    private readonly Color SILVER_THEME_HEADER_LABEL_COLOR = Color.FromArgb(0x46, 0x46, 0x46);

    private readonly Color BLUE_THEME_LINK_LABEL_COLOR = Color.FromArgb(0x00, 0x00, 0xff);
    private readonly Color SILVER_THEME_LINK_LABEL_COLOR = Color.FromArgb(0x00, 0x00, 0xff);
    #endregion

    #region Images

    /// <summary>
    /// These images come from shared resources, and Outlook2010Theme uses the same blue and silver
    /// images.
    /// </summary>
    private readonly Image BLUE_THEME_HEADER_BACKGROUND_IMAGE = Resources.GUI.Images.TaskPaneHeaderBlue;
    private readonly Image SILVER_THEME_HEADER_BACKGROUND_IMAGE = Resources.GUI.Images.TaskPaneHeaderSilver;

    #endregion

    #region Properties

    public override Color ThemeProgressMeterForeColor
    {
      get
      {
        // Any scheme other than BLUE falls to silver, including values this class does not
        // recognise.
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_PROGRESS_METER_FORECOLOR;
          // This default applies to every property in this class, so Office 2007 has only blue and
          // silver looks.
          default: // silver is default
            return SILVER_THEME_PROGRESS_METER_FORECOLOR;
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
          default: // silver is default
            return SILVER_THEME_PROGRESS_METER_BACKCOLOR;
        }
      }
    }

    public override Image ThemeHeaderBackgroundImage
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_HEADER_BACKGROUND_IMAGE;
          default: // silver is default
            return SILVER_THEME_HEADER_BACKGROUND_IMAGE;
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
          default: // silver is default
            return SILVER_THEME_HEADER_LABEL_COLOR;
        }
      }
    }
 
    /// <summary>
    /// Office 2007 theme background color based on the specified outlook theme.
    /// </summary>
    public override Color ThemeBackgroundColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_BACKGROUND_COLOR;
          default: // silver is default
            return SILVER_THEME_BACKGROUND_COLOR;
        }
      }
    }

    /// <summary>
    /// Office 2007 theme foreground color based on the specified outlook theme.
    /// </summary>
    public override Color ThemeForegroundColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_FOREGROUND_COLOR;
          default: // silver is default
            return SILVER_THEME_FOREGROUND_COLOR;
        }
      }
    }

    public override Color ThemeLinkLabelColor
    {
      get
      {
        switch(_officeTheme)
        {
          case OFFICE_THEME.BLUE:
            return BLUE_THEME_LINK_LABEL_COLOR;
          default: // silver is default
            return SILVER_THEME_LINK_LABEL_COLOR;
        }
      }
    }

    #endregion

    /// <summary>
    /// Creates an Office 2007 theme for the control.
    /// </summary>
    /// <param name="pControl">Control to subscribe to theme change events.</param>
    public Outlook2007Theme(Control pControl) 
      : base(pControl, OFFICE_THEME.BLUE, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME)
    {
      // Logged once per construction, which makes it clear from the log which theme class was
      // chosen.
      Log.Logger.Log.Info("Using Outlook 2007 theme");
    }
  }
}
