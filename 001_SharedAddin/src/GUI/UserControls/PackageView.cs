/*
 * Shows one package's recipient, subject, size, status and upload attempt count, and offers
 * recovery of the email when the package is unrecoverable. The constructor fills the labels from
 * the Package, resolves the drafts folder in the package's store and applies the current theme.
 * UpdateView refreshes from the same Package, moving itself onto the UI thread when needed.
 * Recovery runs RecoverEmail on a background thread through a delegate. That thread sends the
 * Outlook work synchronously to the add-in's synchronization context, then cleans the package.
 * DisposeControl releases child controls, the drafts folder COM object and the control itself,
 * only once.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Upload;
using Exception = System.Exception;

namespace SharedAddin.GUI.UserControls
{
  using Resources = SharedAddin.Resources.GUI.UserControls.PackageView;

  public partial class PackageView : UserControl
  {
    /// <summary>
    /// This delegate type exists so RecoverEmail can be started with BeginInvoke, off the UI
    /// thread.
    /// </summary>
    private delegate void RecoverEmailDelegate(Package pPackage);

    private readonly PackageTransferManager _packageTransferManager;
    private readonly RecoverEmailDelegate _recoverEmailDelegate;
    /// <summary>
    /// Resolved once in the constructor as the target of recovery moves; its COM object is released
    /// in DisposeControl.
    /// </summary>
    private readonly MAPIFolder _draftsFolder;
    private readonly Workspace _workspace;
    private readonly string _packageGuid;

    /// <summary>
    /// Set after the first DisposeControl call, even one that threw, so later DisposeControl and
    /// UpdateView calls do nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// The progress meter associated with the package view control.
    /// </summary>
    public PackageProgressMeter ProgressMeter
    {
      get; private set;
    }

    /// <summary>
    /// Gets and sets the package file for this view.
    /// </summary>
    public Package Package
    {
      private get; set;
    }

    public PackageView(Package pPackage, PackageTransferManager pPackageTransferManager)
    {
      //Must set culture before initializing components!
      Util.UIUtils.SetUICultureBeforeExecute(()=>{ InitializeComponent(); });
      
      lblTo.Text = pPackage.To;
      lblSize.Text = Util.IOUtils.FormatFileSize(pPackage.Size, true, true);
      lblStatus.Text = pPackage.DisplayStatus;
      lblSubject.Text = pPackage.Subject;
      // The attempt count starts at "0" and only shows Package.UploadAttempts after the first
      // UpdateView.
      lblUploadAttempts.Text = "0";

      Name = pPackage.GUID;
      ProgressMeter = new PackageProgressMeter(progressBar);
      Package = pPackage;

      _recoverEmailDelegate = RecoverEmail;
      _packageTransferManager = pPackageTransferManager;
      _workspace = Workspace.Instance;
      _packageGuid = pPackage.GUID;
      var folderManager = EntityFactory.FolderManager();
      _draftsFolder = folderManager.GetFolderFromStore(OlDefaultFolders.olFolderDrafts, pPackage.StoredID);
      // The recover button and its help link are shown only for PACKAGE_UNRECOVERABLE; UpdateView
      // applies the same rule on each refresh.
      btnRecoverEmail.Visible = pPackage.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
      hlWhatIsThis.Visible = pPackage.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE;

      // Runs last, after InitializeComponent has created the controls it recolors.
      ApplyTheme();
    }

    public void DisposeControl()
    {
      if(!_disposed)
      {
        try
        {
          foreach(Control control in Controls)
          {
            control.Dispose();
          }
          if (_draftsFolder != null)
          {
            _draftsFolder.ReleaseComObject();
          }
          // An exception from any step is logged as a warning and not rethrown; the finally still
          // marks the view disposed.
          Dispose();
        }
        catch(Exception ex)
        {
          Logger.Log.Warn("Disposing package view control",ex);
        }
        finally
        {
          _disposed = true;
        }
      }
    }

    public void UpdateView()
    {
      if(!_disposed)
      {
        if(InvokeRequired)
        {
          BeginInvoke(new MethodInvoker(UpdateView));
        }
        else
        {
          // The display status is recomputed before DisplayStatus is read, so the label shows the
          // refreshed text.
          Package.UpdateDisplayStatus();
          lblUploadAttempts.Text = Package.UploadAttempts.ToString();
          lblSize.Text = Util.IOUtils.FormatFileSize(Package.Size, true, true);
          lblStatus.Text = Package.DisplayStatus;
          btnRecoverEmail.Visible = Package.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
          hlWhatIsThis.Visible = Package.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
        }
      }
    }

    public void DisposeView()
    {
      Addin.PackageViewer.DisposeView(this);
    }

    public void DisplayView(bool pDisplay)
    {
      Addin.PackageViewer.DisplayView(Package, pDisplay);
    }

    private void btnRecoverEmail_Click(object sender, EventArgs e)
    {
      // The click handler returns at once; RecoverEmail runs on a thread-pool thread with no
      // completion callback.
      _recoverEmailDelegate.BeginInvoke(Package, null, null);
    }

    private void RecoverEmail(Package pPackage)
    {
      // If no folder is found for the package GUID, recovery does nothing and no message is shown.
      DirectoryInfo packageFolder = _workspace.FindPackageFolder(pPackage.GUID);
      if(packageFolder != null)
      {
        lock(packageFolder)
        {
          //Invoke in Outlook UI thread synchronously.
          Addin.SyncContext.Send(new SendOrPostCallback(o => RecoverEmailHelper(pPackage)), null);
          // Clean runs only after Send has returned, so it runs after RecoverEmailHelper has
          // finished on the UI thread and while the folder lock is still held.
          pPackage.Clean();
        }
      }
    }

    private void RecoverEmailHelper(Package pPackage)
    {
      MailItem package = null;
      //Return the package to the default state since its
      //no longer in error. Data is maintained for display.
      _packageTransferManager.UpdateTransmissionErrorCount(pPackage, false);

      string messageBoxText;
      // Returns true and fills package through the ref argument when the matching outbox email
      // exists; otherwise the not-recovered message is shown.
      if(pPackage.GetCorrespondingEmailFromOutbox(ref package))
      {
        Email email = new Email(package);
        // The moved item is wrapped so its COM object is released when the using block ends; the
        // original outbox item is released inside the block once the move has returned a new item.
        using(var movedPackage = email.Move(_draftsFolder).WithComCleanup())
        {
          package.ReleaseComObject();
          email = new Email(movedPackage.Resource);
          // The package GUID property is removed and the delivery date reverted before Save, so
          // the draft is stored without them.
          email.Properties.RemoveProperty(Properties.PackageGuidTag);
          email.DeliveryDate.Revert();
          email.Save();
        }
        messageBoxText = Resources.EmailMovedToDrafts;
      }
      else
      {
        messageBoxText = Resources.EmailNotRecovered;
      }

      // Shown in both outcomes; it is modal and runs on the UI thread, so the background thread
      // stays blocked in Send until the user closes it.
      OutlookMessageBox.ShowModal(
        messageBoxText,
        Resources.RecoverEmailCaption,
        MessageBoxButtons.OK,
        MessageBoxIcon.Asterisk);
    }

    private void hlWhatIsThis_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      HelpGuide.LaunchHelpGuide(HelpGuide.ARTICLE.WHAT_IS_THIS_RECOVER_EMAIL);
    }

    /// <summary>
    /// With no theme available, the designer colors stay in place.
    /// </summary>
    private void ApplyTheme()
    {
      var theme = Addin.PackageViewer.OfficeTheme;
      if (theme != null)
      {
        foreach(Control control in Controls)
        {
          // LinkLabel derives from Label, so links get the foreground color here and then a link
          // color in the next check.
          if (control is Label)
          {
            control.ForeColor = theme.ThemeForegroundColor;
          }

          if (control is LinkLabel)
          {
            ((LinkLabel) control).LinkColor = theme.ThemeLinkLabelColor;
          }
        }
      }
    }
  }
}
