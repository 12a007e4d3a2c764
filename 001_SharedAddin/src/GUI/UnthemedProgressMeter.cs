/*
 * Progress bar that calls SetWindowTheme on each native handle it creates. Any exception there is
 * logged, and handle creation still completes.
 */
using System;
using System.Windows.Forms;
using SharedAddin.Log;

namespace SharedAddin.GUI
{
  internal class UnthemedProgressMeter : ProgressBar
  {
    protected override void CreateHandle()
    {
      base.CreateHandle();

      try
      {
        NativeMethods.SetWindowTheme(Handle, string.Empty, string.Empty);
      }
      catch (Exception ex)
      {
        Logger.Log.Error("Removing theme from progress meter control", ex);
      }
    }
  }
}
