/*
 * Per-package progress bar that wraps a given ProgressBar and reads its amounts from BytesTally.
 * BytesTally must be set before the first refresh.
 */
using System.Windows.Forms;
using SharedAddin.GUI.ProgressMeter;
using SharedAddin.Upload;

namespace SharedAddin.GUI
{
  public sealed class PackageProgressMeter : AbstractProgressMeter
  {
    public PackageBytesTally BytesTally { private get; set; }

    public PackageProgressMeter(ProgressBar pProgressBar) : base(pProgressBar)
    {
      var theme = Addin.PackageViewer.OfficeTheme;

      // The black background is kept only when no theme object is available.
      _progressMeterCtrl.BackColor = System.Drawing.Color.Black;      
      if (theme != null)
      {
        _progressMeterCtrl.ForeColor = theme.ThemeProgressMeterForeColor;
        _progressMeterCtrl.BackColor = theme.ThemeProgressMeterBackColor;
      }
    }

    protected override void GetProgressMeterData(out decimal dividend, out decimal divisor)
    {
      dividend = BytesTally.BytesTransferred;
      divisor = BytesTally.TotalBytes;
    }
  }
}
