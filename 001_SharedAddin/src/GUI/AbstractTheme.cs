/*
 * Colors a control tree to match the host's Office theme. The constructor reads an integer from a
 * current-user registry value and maps it to an OFFICE_THEME through the overridable
 * SetOfficeTheme. It then walks the tree from the root control and pushes the abstract palette
 * properties onto selected control types. When a registry path is given, it also starts a
 * RegistryMonitor and repeats the mapping and the walk whenever the value changes. Dispose stops
 * that monitor.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using SharedAddin.GUI.UserControls;
using SharedAddin.Log;
using SharedAddin.Settings;

namespace SharedAddin.GUI
{
  public abstract class AbstractTheme
  {
    protected enum OFFICE_THEME
    {
      BLUE,
      SILVER,
      BLACK,
      WHITE,
      LIGHT_GRAY,
      DARK_GRAY
    }

    private const string HEADER_LABEL_CONTEXT = "Header";

    /// <summary>
    /// This is static, so each new theme instance replaces it with its own ApplyThemeToControl.
    /// Marshalled calls then use the most recent instance.
    /// </summary>
    private static UpdateControlThemeDelegate _updateControlThemeDelegate;

    private readonly RegistryMonitor<int> _themeRegistryMonitor;
    private readonly Control _rootControl;

    protected OFFICE_THEME _officeTheme;

    public abstract Color ThemeProgressMeterForeColor { get; }
    public abstract Color ThemeProgressMeterBackColor { get; }
    public abstract System.Drawing.Image ThemeHeaderBackgroundImage { get; }
    public abstract Color ThemeHeaderLabelColor { get; }
    public abstract Color ThemeBackgroundColor { get; }
    public abstract Color ThemeForegroundColor { get; }
    public abstract Color ThemeLinkLabelColor { get; }

    /// <summary>
    /// Order matters here. The default theme is set first so that a failed registry read keeps it.
    /// The delegate is assigned before ApplyTheme because ApplyThemeToControl may BeginInvoke it. A
    /// null or empty path means no registry read and no monitoring.
    /// </summary>
    protected AbstractTheme(Control pControl, OFFICE_THEME pDefaultTheme, string pThemeRegistryPath, string pThemeRegistrySettingName)
    {
      _rootControl = pControl;
      _officeTheme = pDefaultTheme;

      _updateControlThemeDelegate = ApplyThemeToControl;

      GetCurrentOfficeTheme(pThemeRegistryPath, pThemeRegistrySettingName);
      ApplyTheme(pControl);

      if (!string.IsNullOrEmpty(pThemeRegistryPath))
      {
        // setup theme change monitoring
        _themeRegistryMonitor = new RegistryMonitor<int>(RegistryHive.CurrentUser, pThemeRegistryPath, pThemeRegistrySettingName);
        _themeRegistryMonitor.RegChanged += _themeRegistryMonitor_RegChanged;
        _themeRegistryMonitor.Error += _themeRegistryMonitor_Error;
        _themeRegistryMonitor.Start();
      }
    }

    public void Dispose()
    {
      if (_themeRegistryMonitor != null)
        _themeRegistryMonitor.Stop();
    }

    protected virtual void SetOfficeTheme(int pRegValue)
    {
      if (pRegValue == 2)
        _officeTheme = OFFICE_THEME.SILVER;
      else if (pRegValue == 3)
        _officeTheme = OFFICE_THEME.BLACK;
      else
        _officeTheme = OFFICE_THEME.BLUE;
    }

    private void GetCurrentOfficeTheme(string pThemeRegistryPath, string pThemeRegistrySettingName)
    {
      try
      {
        if (!string.IsNullOrEmpty(pThemeRegistryPath))
        {
          using (RegistryKey officeThemeRegistryKey = Registry.CurrentUser.OpenSubKey(pThemeRegistryPath, false))
          {
            if (officeThemeRegistryKey != null)
            {
              int themeSetting;

              // If the value is missing, GetValue returns null and ToString throws. The catch
              // below logs this and the default theme stays. A non-numeric value fails TryParse
              // and leaves 0, which SetOfficeTheme maps to its fallback.
              var regSettingValue = officeThemeRegistryKey.GetValue(pThemeRegistrySettingName).ToString();
              int.TryParse(regSettingValue, out themeSetting);

              SetOfficeTheme(themeSetting);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log.Debug("Accessing office theme from registry", ex);
      }
    }

    private void ApplyTheme(Control pControl)
    {
      ApplyThemeToControls(pControl);
    }

    /// <summary>
    /// The root is styled only on the top call. Below it, only the listed control types are styled,
    /// but the walk descends into every child that has children, whatever its type.
    /// </summary>
    private void ApplyThemeToControls(Control pControl)
    {
      // style the root control
      if (pControl.Equals(_rootControl))
        ApplyThemeToControl(pControl);

      foreach (Control control in pControl.Controls)
      {
        if (control is ProgressBar || control is GeneralStatus || control is TransferStatus || control is LinkLabel || control is Label)
          ApplyThemeToControl(control);

        if (control.Controls.Count > 0)
          ApplyThemeToControls(control);
      }
    }

    /// <summary>
    /// When called off the control's owning thread, this queues itself to that thread through
    /// BeginInvoke and returns at once. The queued call then runs the checks below.
    /// </summary>
    private void ApplyThemeToControl(Control pControl)
    {
      if (pControl.InvokeRequired == true)
      {
        pControl.BeginInvoke(_updateControlThemeDelegate, pControl);
        return;
      }

      if (pControl is GeneralStatus || pControl is TransferStatus)
      {
        // update background image
        pControl.BackgroundImage = ThemeHeaderBackgroundImage;

        // update background color
        pControl.BackColor = ThemeBackgroundColor;
      }

      if (pControl is Label)
      {
        if (pControl.Name.Contains(HEADER_LABEL_CONTEXT))
          pControl.ForeColor = ThemeHeaderLabelColor;
        else
          pControl.ForeColor = ThemeForegroundColor;
      }

      // LinkLabel derives from Label, so a link label gets both the ForeColor above and this
      // LinkColor.
      if (pControl is LinkLabel)
        ((LinkLabel)pControl).LinkColor = ThemeLinkLabelColor;

      if (pControl is ProgressBar)
      {
        pControl.ForeColor = ThemeProgressMeterForeColor;
        pControl.BackColor = ThemeProgressMeterBackColor;
      }

      if (pControl is PackageViewer)
        pControl.BackColor = ThemeBackgroundColor;
    }

    /// <summary>
    /// The theme is reapplied only when the monitor yields a value, and then the whole tree is
    /// restyled from the root.
    /// </summary>
    private void _themeRegistryMonitor_RegChanged(object sender, EventArgs e)
    {
      int themeSetting;

      if (_themeRegistryMonitor.GetSettingValue(out themeSetting))
      {
        SetOfficeTheme(themeSetting);
        ApplyTheme(_rootControl);
      }
    }

    private void _themeRegistryMonitor_Error(object sender, System.IO.ErrorEventArgs e)
    {
      Logger.Log.Debug("Difficulty registering for office theme notifications");
    }

    private delegate void UpdateControlThemeDelegate(Control pControl);
  }
}
