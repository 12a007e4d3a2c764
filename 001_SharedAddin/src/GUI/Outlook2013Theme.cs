/*
 * Office 2013 palette with three variants: white, light gray and dark gray. The base constructor
 * reads the "UI Theme" value under the Office 15.0 Common key, SetOfficeTheme maps it, and each
 * property picks the matching field. The registry monitor repeats the mapping when the value
 * changes. The LIGHT_GRAY passed to the base is kept only when the read fails, for example when
 * the key or the value is missing.
 */
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Log;
using SharedAddin.Resources.GUI;

namespace SharedAddin.GUI
{
  internal sealed class Outlook2013Theme : AbstractTheme
  {
    private const string OFFICE_THEME_REG_KEY_PATH = @"Software\Microsoft\Office\15.0\Common";
    private const string OFFICE_THEME_REG_SETTING_NAME = "UI Theme";

    /// <summary>
    /// Each property tests WHITE, then LIGHT_GRAY, and returns the dark gray value for anything
    /// else. SetOfficeTheme here sets only these three themes, so that fallback is reached only
    /// through DARK_GRAY.
    /// </summary>
    public override Color ThemeProgressMeterForeColor
    {
      get 
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_PROGRESS_METER_FORECOLOR;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_PROGRESS_METER_FORECOLOR;

        return DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR;
      }
    }

    public override Color ThemeProgressMeterBackColor
    {
      get 
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_PROGRESS_METER_BACKCOLOR;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_PROGRESS_METER_BACKCOLOR;

        return DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR;
      }
    }

    public override Image ThemeHeaderBackgroundImage
    {
      get 
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_HEADER_BACKGROUND_IMAGE;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_HEADER_BACKGROUND_IMAGE;

        return DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE;
      }
    }

    public override Color ThemeHeaderLabelColor
    {
      get 
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_HEADER_LABEL_COLOR;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_HEADER_LABEL_COLOR;

        return DARK_GRAY_THEME_HEADER_LABEL_COLOR;
      }
    }

    /// <summary>
    /// The base applies this to GeneralStatus, TransferStatus and PackageViewer controls. For
    /// example, a registry value of 1 gives LIGHT_GRAY and so a background of 241,241,241.
    /// </summary>
    public override Color ThemeBackgroundColor
    {
      get 
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_BACKGROUND_COLOR;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_BACKGROUND_COLOR;

        return DARK_GRAY_THEME_BACKGROUND_COLOR;
      }
    }

    public override Color ThemeForegroundColor
    {
      get 
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_FOREGROUND_COLOR;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_FOREGROUND_COLOR;

        return DARK_GRAY_THEME_FOREGROUND_COLOR;
      }
    }

    public override Color ThemeLinkLabelColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.WHITE)
          return WHITE_THEME_LINK_LABEL_COLOR;
        else if (_officeTheme == OFFICE_THEME.LIGHT_GRAY)
          return LIGHT_GRAY_THEME_LINK_LABEL_COLOR;

        return DARK_GRAY_THEME_LINK_LABEL_COLOR;
      }
    }

    /// <summary>
    /// These are initialized before the base constructor runs, which is why the first theme pass
    /// already sees them. Some entries repeat across variants: the foreground is black in all
    /// three, and white and light gray share one progress fore color.
    /// </summary>
    private readonly Color WHITE_THEME_PROGRESS_METER_FORECOLOR     = Color.FromArgb(23, 149, 255);
    private readonly Color LIGHT_GRAY_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(23, 149, 255);
    private readonly Color DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR  = Color.FromArgb(137, 137, 137);
    private readonly Color WHITE_THEME_PROGRESS_METER_BACKCOLOR      = Color.FromArgb(225, 225, 225);
    private readonly Color LIGHT_GRAY_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(255, 255, 255);
    private readonly Color DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR  = Color.FromArgb(255, 255, 255);
    private readonly Color WHITE_THEME_FOREGROUND_COLOR             = Color.FromArgb(0, 0, 0);
    private readonly Color LIGHT_GRAY_THEME_FOREGROUND_COLOR        = Color.FromArgb(0, 0, 0);
    private readonly Color DARK_GRAY_THEME_FOREGROUND_COLOR         = Color.FromArgb(0, 0, 0);
    private readonly Color WHITE_THEME_BACKGROUND_COLOR             = Color.FromArgb(252, 252, 252);
    private readonly Color LIGHT_GRAY_THEME_BACKGROUND_COLOR        = Color.FromArgb(241, 241, 241);
    private readonly Color DARK_GRAY_THEME_BACKGROUND_COLOR         = Color.FromArgb(222, 222, 222);
    private readonly Color WHITE_THEME_HEADER_LABEL_COLOR           = Color.FromArgb(0, 51, 153);
    private readonly Color LIGHT_GRAY_THEME_HEADER_LABEL_COLOR      = Color.FromArgb(70, 70, 70);
    private readonly Color DARK_GRAY_THEME_HEADER_LABEL_COLOR       = Color.FromArgb(70, 70, 70);
    private readonly Color WHITE_THEME_LINK_LABEL_COLOR             = Color.FromArgb(0, 0, 255);
    private readonly Color LIGHT_GRAY_THEME_LINK_LABEL_COLOR        = Color.FromArgb(0, 0, 255);
    private readonly Color DARK_GRAY_THEME_LINK_LABEL_COLOR         = Color.FromArgb(0, 0, 255);

    /// <summary>
    /// One header image per variant, taken from the resource class for each instance.
    /// </summary>
    private readonly Image WHITE_THEME_HEADER_BACKGROUND_IMAGE      = Images.TaskPaneHeaderWhite;
    private readonly Image LIGHT_GRAY_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderLightGray;
    private readonly Image DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE  = Images.TaskPaneHeaderDarkGray;

    /// <summary>
    /// Passes the 15.0 key, so the base both reads the setting now and watches it for changes.
    /// </summary>
    public Outlook2013Theme(Control pControl)
      : base(pControl, OFFICE_THEME.LIGHT_GRAY, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME)
    {
      Logger.Log.Info("Using Outlook 2013 theme");
    }

    /// <summary>
    /// Maps 1 to LIGHT_GRAY, 2 to DARK_GRAY and any other number to WHITE. A non-numeric value
    /// arrives here as 0 and gives WHITE. A missing value never reaches this method and leaves
    /// LIGHT_GRAY.
    /// </summary>
    protected override void SetOfficeTheme(int pRegValue)
    {
      switch (pRegValue)
      {
        case 1:
          _officeTheme = OFFICE_THEME.LIGHT_GRAY;
          break;
        case 2:
          _officeTheme = OFFICE_THEME.DARK_GRAY;
          break;
        default:
          _officeTheme = OFFICE_THEME.WHITE;
          break;
      }
    }
  }
}   
