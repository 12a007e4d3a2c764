/*
 * Office 2016 palette with two variants. The base reads the "UI Theme" value under the Office 16.0
 * Common key and watches it. SetOfficeTheme maps 3 to DARK_GRAY and every other number to WHITE.
 * Each property returns its dark gray field only for DARK_GRAY and the white field otherwise.
 */
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Log;
using SharedAddin.Resources.GUI;

namespace SharedAddin.GUI
{
  internal sealed class Outlook2016Theme : AbstractTheme
  {
    private const string OFFICE_THEME_REG_KEY_PATH = @"Software\Microsoft\Office\16.0\Common";
    private const string OFFICE_THEME_REG_SETTING_NAME = "UI Theme";

    /// <summary>
    /// These properties test only for DARK_GRAY. So the LIGHT_GRAY default given to the base, which
    /// is kept when the registry read fails, is drawn with the white palette.
    /// </summary>
    public override Color ThemeProgressMeterForeColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR;

        return WHITE_THEME_PROGRESS_METER_FORECOLOR;
      }
    }

    public override Color ThemeProgressMeterBackColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR;

        return WHITE_THEME_PROGRESS_METER_BACKCOLOR;
      }
    }

    public override Image ThemeHeaderBackgroundImage
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE;

        return WHITE_THEME_HEADER_BACKGROUND_IMAGE;
      }
    }

    public override Color ThemeHeaderLabelColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_HEADER_LABEL_COLOR;

        return WHITE_THEME_HEADER_LABEL_COLOR;
      }
    }

    public override Color ThemeBackgroundColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_BACKGROUND_COLOR;

        return WHITE_THEME_BACKGROUND_COLOR;
      }
    }

    public override Color ThemeForegroundColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_FOREGROUND_COLOR;

        return WHITE_THEME_FOREGROUND_COLOR;
      }
    }

    public override Color ThemeLinkLabelColor
    {
      get
      {
        if (_officeTheme == OFFICE_THEME.DARK_GRAY)
          return DARK_GRAY_THEME_LINK_LABEL_COLOR;

        return WHITE_THEME_LINK_LABEL_COLOR;
      }
    }

    private readonly Color WHITE_THEME_PROGRESS_METER_FORECOLOR      = Color.FromArgb(23, 149, 255);
    /// <summary>
    /// Dark gray pairs a white foreground with a 106,106,106 background. Its header labels use
    /// 70,70,70 instead of the white variant's 0,51,153.
    /// </summary>
    private readonly Color DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR  = Color.FromArgb(255, 110, 4);
    private readonly Color WHITE_THEME_PROGRESS_METER_BACKCOLOR      = Color.FromArgb(225, 225, 225);
    private readonly Color DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR  = Color.FromArgb(255, 255, 255);
    private readonly Color WHITE_THEME_FOREGROUND_COLOR              = Color.FromArgb(0, 0, 0);
    private readonly Color DARK_GRAY_THEME_FOREGROUND_COLOR          = Color.FromArgb(255, 255, 255);
    private readonly Color WHITE_THEME_BACKGROUND_COLOR              = Color.FromArgb(252, 252, 252);
    private readonly Color DARK_GRAY_THEME_BACKGROUND_COLOR          = Color.FromArgb(106, 106, 106);
    private readonly Color WHITE_THEME_HEADER_LABEL_COLOR            = Color.FromArgb(0, 51, 153);
    private readonly Color DARK_GRAY_THEME_HEADER_LABEL_COLOR        = Color.FromArgb(70, 70, 70);
    private readonly Color WHITE_THEME_LINK_LABEL_COLOR              = Color.FromArgb(0, 0, 255);
    private readonly Color DARK_GRAY_THEME_LINK_LABEL_COLOR          = Color.FromArgb(0, 0, 255);

    /// <summary>
    /// There are only two header images here; no light gray image is used.
    /// </summary>
    private readonly Image WHITE_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderWhite;
    private readonly Image DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderDarkGray;

    /// <summary>
    /// The base applies the palette before this log line runs. If the registry value is 3 at that
    /// point, the dark palette shows straight away.
    /// </summary>
    public Outlook2016Theme(Control pControl)
      : base(pControl, OFFICE_THEME.LIGHT_GRAY, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME)
    {
      Logger.Log.Info("Using Outlook 2016 theme");
    }

    /// <summary>
    /// For example, 3 gives DARK_GRAY, while 1, 2 or a non-numeric value (parsed as 0) give WHITE.
    /// </summary>
    protected override void SetOfficeTheme(int pRegValue)
    {
      if (pRegValue == 3)
        _officeTheme = OFFICE_THEME.DARK_GRAY;
      else
        _officeTheme = OFFICE_THEME.WHITE;
    }
  }
}
