/*
 * Shared refresh logic for progress bars. Subclasses supply the done and total amounts, and
 * SetProgressMeterPercent turns them into a percent on the wrapped ProgressBar.
 */
using System.Windows.Forms;
using SharedAddin.Upload;

namespace SharedAddin.GUI
{
  public abstract class AbstractProgressMeter
  {
    protected const decimal MAX_PERCENT_COMPLETE = 100;
    protected const decimal MAX_RANGE_VALUE = 100;

    protected ProgressBar _progressMeterCtrl;
    protected bool _attached = false;

    public Control ProgressMeterCtrl
    {
      get { return _progressMeterCtrl; }
    }

    protected abstract void GetProgressMeterData(out decimal dividend, out decimal divisor);

    protected AbstractProgressMeter()
    {
    }

    protected AbstractProgressMeter(ProgressBar pProgressBar)
    {
      _progressMeterCtrl = pProgressBar;
      _progressMeterCtrl.Style = ProgressBarStyle.Continuous;
      _progressMeterCtrl.Visible = false;
    }

    public void SetProgressMeterPercent()
    {
      if (_progressMeterCtrl == null)
        return;

      EnsureProgressMeterAttached();

      decimal dividend;
      decimal divisor;

      GetProgressMeterData(out dividend, out divisor);

      // The cast truncates, so 1 of 3 gives 33. ProgressBar.Value throws if the result falls
      // outside the bar's Minimum to Maximum range.
      var percentCompleted = (int) (MAX_PERCENT_COMPLETE*(dividend/divisor));

      // The first refresh is also what makes a newly built, hidden bar visible.
      _progressMeterCtrl.Visible = false;
      _progressMeterCtrl.Value = percentCompleted;
      _progressMeterCtrl.Visible = true;
    }

    protected virtual void EnsureProgressMeterAttached()
    {
    }
  }
}
