/*
 * Displays a general status message and an optional link in a user control. UpdateGeneralStatus
 * can be called from any thread: off the UI thread it re-queues itself with BeginInvoke and
 * returns at once. On the UI thread it asks DisplayStatus for the text, the shown link text, the
 * link target and a visibility flag. It then rebuilds one link spanning the whole link text, and a
 * click opens that target through Process.Start.
 */
using System.Windows.Forms;

namespace SharedAddin.GUI.UserControls
{
  internal partial class GeneralStatus : UserControl
  {
    public GeneralStatus()
    {
      Util.UIUtils.SetUICultureBeforeExecute(()=>InitializeComponent());
    }

    public void UpdateGeneralStatus()
    {
      if(!InvokeRequired)
      {
        string defaultURL = string.Empty,
          displayURL = string.Empty,
          generalStatus = string.Empty;

        DisplayStatus displayStatus = new DisplayStatus();
        bool isGeneralStatusVisible = false;

        generalStatus = displayStatus.GetDisplayStatus(
          ref displayURL,
          ref defaultURL,
          ref isGeneralStatusVisible);

        lblGeneralStatus.Text = generalStatus;
        linkLabel.Visible = isGeneralStatusVisible;
        linkLabel.Text = displayURL;
        // Links are cleared first so repeated updates do not pile up link ranges; the new link
        // covers characters 0 to displayURL.Length and carries defaultURL as its data.
        linkLabel.Links.Clear();
        linkLabel.Links.Add(0, displayURL.Length, defaultURL);
      }
      else
      {
        BeginInvoke(new MethodInvoker(UpdateGeneralStatus));
      }
    }

    private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The type check skips the launch when LinkData is null or not a string.
      if(e.Link.LinkData is string)
      {
        System.Diagnostics.Process.Start(e.Link.LinkData as string);
      }
    }
  }
}
