/*
 * Places a progress bar that shows overall transfer progress inside the host application's status
 * bar window. The base class reads bytes transferred and total bytes from a shared
 * PackageBytesTally. On each SetProgressMeterPercent call it retries moving the bar into the
 * status bar until one attempt succeeds. Each subclass builds a hidden bar with fixed pixel
 * geometry and colors and forces its native handle at construction. The 2010 variant uses a
 * two-step window search because its status bar sits deeper in the window tree.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SharedAddin.Log;
using SharedAddin.Upload;
using SharedAddin.GUI.ProgressMeter;

namespace SharedAddin.GUI
{
  public abstract class AbstractGlobalProgressMeter : AbstractProgressMeter
  {
    private const string STATUS_BAR_WINDOW_CLASS_NAME = "msctls_statusbar32";
    private const int PROGRESS_METER_TIMER_INTERVAL = 1000; // 1 second

    /// <summary>
    /// Shared tally that is read on every refresh; this class only reads it.
    /// </summary>
    private readonly PackageBytesTally _packageBytesTally;

    public AbstractGlobalProgressMeter(PackageBytesTally pPackageBytesTally)
    {
      _packageBytesTally = pPackageBytesTally;
    }

    /// <summary>
    /// Supplies the numerator and denominator for the base percent calculation, so 512 of 2048
    /// bytes shows 25. TotalBytes must be nonzero there, since decimal division by zero throws.
    /// </summary>
    protected override void GetProgressMeterData(out decimal dividend, out decimal divisor)
    {
      dividend = _packageBytesTally.BytesTransferred;
      divisor = _packageBytesTally.TotalBytes;
    }

    /// <summary>
    /// Runs before every refresh. Once AttachProgressMeter sets _attached, later calls do nothing.
    /// Until then each refresh tries again, so a status bar that appears later is still picked up.
    /// </summary>
    protected override void EnsureProgressMeterAttached()
    {
      if (!_attached && _progressMeterCtrl != null)
        AttachProgressMeter();
    }

    /// <summary>
    /// Reading Handle makes WinForms create the native window now, on the constructing thread; the
    /// ToString call only gives that read a statement to sit in. SetParent in AttachProgressMeter
    /// needs this handle.
    /// </summary>
    protected void EnsureHandleCreated()
    {
      if (_progressMeterCtrl != null && !_progressMeterCtrl.IsHandleCreated)
        _progressMeterCtrl.Handle.ToString();
    }

    /// <summary>
    /// Depth-first search. It first looks for a direct child that matches the class and caption.
    /// Failing that, it steps through each child, passing the previous one back as the start point,
    /// and searches beneath each one. Returns the first match, or IntPtr.Zero.
    /// </summary>
    protected IntPtr FindWindowRecursively(IntPtr pHwndParent, string pClass, string pCaption)
    {
      var hWndChild = NativeMethods.FindWindowExW(pHwndParent, IntPtr.Zero, pClass, pCaption);

      if (hWndChild == IntPtr.Zero)
      {
        var hWnd = IntPtr.Zero;

        while ((hWnd = NativeMethods.FindWindowExW(pHwndParent, hWnd, null, null)) != IntPtr.Zero)
        {
          hWndChild = FindWindowRecursively(hWnd, pClass, pCaption);
          if (hWndChild != IntPtr.Zero)
            break;
        }
      }

      return hWndChild;
    }

    /// <summary>
    /// Looks only at direct children of the process main window. IntPtr.Zero means no status bar
    /// was found, and the meter stays unattached.
    /// </summary>
    protected virtual IntPtr GetHandleToStatusBar()
    {
      var hWndParent = Process.GetCurrentProcess().MainWindowHandle;

      var hWndChild = NativeMethods.FindWindowExW(hWndParent, IntPtr.Zero, STATUS_BAR_WINDOW_CLASS_NAME, null);

      return hWndChild;
    }

    /// <summary>
    /// Moves the bar's native window under the status bar. _attached becomes true only when
    /// SetParent returns a nonzero handle. A missing status bar, a failed reparent or a logged
    /// exception all lead to another attempt on the next refresh.
    /// </summary>
    private void AttachProgressMeter()
    {
      try
      {
        var hwndStatusBar = GetHandleToStatusBar();

        if (hwndStatusBar != IntPtr.Zero)
        {
          var hWndParent = NativeMethods.SetParent(_progressMeterCtrl.Handle, hwndStatusBar);
          if (hWndParent != IntPtr.Zero)
          {
            Logger.Log.Info("Global progress meter attached");
            _attached = true;
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log.Error("Attaching global progress meter", ex);
      }
    }
  }

  /// <summary>
  /// A plain ProgressBar, 100 by 14 px, placed at 100,5 inside the status bar.
  /// </summary>
  internal class Outlook2003GlobalProgressMeter : AbstractGlobalProgressMeter
  {
    private const int PROGRESS_METER_WIDTH = 100;
    private const int PROGRESS_METER_HEIGHT = 14;
    private const int PROGRESS_METER_LEFT = 100;                                           
    private const int PROGRESS_METER_TOP = 5;

    public Outlook2003GlobalProgressMeter(PackageBytesTally pPackageBytesTally) : base(pPackageBytesTally)
    {
      _progressMeterCtrl = new ProgressBar
                           {
                             Style = ProgressBarStyle.Continuous,
                             Height = PROGRESS_METER_HEIGHT,
                             Width = PROGRESS_METER_WIDTH,
                             Left = PROGRESS_METER_LEFT,
                             Top = PROGRESS_METER_TOP,
                             ForeColor = Color.FromArgb(100, 145, 33),
                             BackColor = Color.FromArgb(165, 165, 165),
                             Visible = false
                           };

      EnsureHandleCreated();
    }
  }

  internal class Outlook2007GlobalProgressMeter : AbstractGlobalProgressMeter
  {
    private const int PROGRESS_METER_WIDTH = 100;
    private const int PROGRESS_METER_HEIGHT = 13;
    private const int PROGRESS_METER_LEFT = 100;
    private const int PROGRESS_METER_TOP = 6;

    public Outlook2007GlobalProgressMeter(PackageBytesTally pPackageBytesTally) : base(pPackageBytesTally)
    {
      _progressMeterCtrl = new UnthemedProgressMeter
                           {
                             Style = ProgressBarStyle.Continuous,
                             Height = PROGRESS_METER_HEIGHT,
                             Width = PROGRESS_METER_WIDTH,
                             Left = PROGRESS_METER_LEFT,
                             Top = PROGRESS_METER_TOP,
                             ForeColor = Color.FromArgb(100, 145, 33),
                             BackColor = Color.FromArgb(171, 179, 199),
                             Visible = false
                           };

      EnsureHandleCreated();
    }
  }

  internal class Outlook2010GlobalProgressMeter : AbstractGlobalProgressMeter
  {
    private const string STATUS_BAR_ROOT_WINDOW_CLASS_NAME_2010 = "MsoCommandBarDock";
    private const string STATUS_BAR_ROOT_WINDOW_TITLE_2010 = "MsoDockBottom";
    private const string STATUS_BAR_WINDOW_CLASS_NAME_2010 = "NetUIHWND";

    private const int PROGRESS_METER_WIDTH = 88;
    private const int PROGRESS_METER_HEIGHT = 10;
    private const int PROGRESS_METER_LEFT = 200;
    private const int PROGRESS_METER_TOP = 7;

    public Outlook2010GlobalProgressMeter(PackageBytesTally pPackageBytesTally)
      : base(pPackageBytesTally)
    {
      _progressMeterCtrl = new UnthemedProgressMeter
                           {
                             Style = ProgressBarStyle.Continuous,
                             Height = PROGRESS_METER_HEIGHT,
                             Width = PROGRESS_METER_WIDTH,
                             Left = PROGRESS_METER_LEFT,
                             Top = 7,
                             ForeColor = Color.FromArgb(109, 168, 30),
                             BackColor = Color.FromArgb(213, 218, 229),
                             Visible = false
                           };

      EnsureHandleCreated();
    }

    /// <summary>
    /// Finds the container window directly under the main window by class and title, then searches
    /// recursively beneath it for the status bar class. If the container is not found, the search
    /// stops and IntPtr.Zero is returned.
    /// </summary>
    protected override IntPtr GetHandleToStatusBar()
    {
      var hWndParent = Process.GetCurrentProcess().MainWindowHandle;

      // find the main status bar container window handle
      var hWndChild = NativeMethods.FindWindowExW(hWndParent, IntPtr.Zero, STATUS_BAR_ROOT_WINDOW_CLASS_NAME_2010, STATUS_BAR_ROOT_WINDOW_TITLE_2010);

      if (hWndChild != IntPtr.Zero)
        hWndChild = FindWindowRecursively(hWndChild, STATUS_BAR_WINDOW_CLASS_NAME_2010, string.Empty);

      return hWndChild;
    }
  }
}
