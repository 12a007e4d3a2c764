/*
 * Rewrites a sent Outlook mail that belongs to a package. The public entry point reads a package
 * GUID from the mail's properties and asks the workspace for the matching package folder. If the
 * folder is found, the mail is rewritten from the deserialized package; if not, only the GUID
 * property is stripped. Every access to the mail item is marshalled onto Addin.SyncContext with
 * Send. Calls are serialized by an instance lock, and the package folder object is also locked
 * while it is read and the mail is altered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using SharedAddin.Entity;
using SharedAddin.Log;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Processors
{
  public sealed class SentItemProcessor
  {
    private readonly Workspace _workspace;
    private readonly SecurityManager _securityManager;
    private readonly object _padlock = new object();

    public SentItemProcessor()
    {
      _workspace = Entity.Workspace.Instance;
      _securityManager = EntityFactory.SecurityManager();
    }

    public void ModifySentItem(Outlook.MailItem pMailItem)
    {
      lock (_padlock)
      {
        try
        {
          var guid = GetPackageGuidFromEmail(pMailItem);

          // Mails without the package GUID property are left unchanged.
          if (guid != null)
          {
            ModifySentItem(pMailItem, guid);
          }

          Extensions.ComCleanupExtensions.ReleaseComObject(pMailItem);
        }
        catch (Exception e)
        {
          Logger.Log.Error("Altering sent item", e);
        }
      }
    }

    private void ModifySentItem(Outlook.MailItem pMailItem, string pGuid)
    {
      DirectoryInfo packageFolder;
      Package package = null;

      if ((packageFolder = _workspace.FindPackageFolder(pGuid)) != null)
      {
        // Locks the DirectoryInfo instance returned by FindPackageFolder for the whole
        // read-and-rewrite step.
        lock (packageFolder)
        {
          if (ObtainedPackage(ref package, packageFolder))
          {
            AlterSentItem(pMailItem, package);
          }
        }
      }
      else
      {
        // With no package folder there is nothing to rebuild the mail from, so only the GUID tag
        // is removed and the mail is saved.
        RemovePackageGuidFromEmail(pMailItem);
      }
    }

    private void RemovePackageGuidFromEmail(Outlook.MailItem pMailItem)
    {
      var removePackageGuidProperty = new System.Threading.SendOrPostCallback(dummy =>
      {
        var email = new Email(pMailItem);
        email.Properties.RemoveProperty(Properties.PackageGuidTag);
        email.Save();
      });

      Addin.SyncContext.Send(removePackageGuidProperty, null);
    }

    private string GetPackageGuidFromEmail(Outlook.MailItem pMailItem)
    {
      string guid = null;

      var getPackageGuidProperty = new System.Threading.SendOrPostCallback(dummy =>
      {
        var email = new Email(pMailItem);
        guid = email.Properties.GetPropertyValue(Properties.PackageGuidTag);
      });

      // Send blocks until the callback has run, so guid is already assigned when it is returned.
      Addin.SyncContext.Send(getPackageGuidProperty, null);

      return guid;
    }

    private bool ObtainedPackage(ref Package pPackage, DirectoryInfo pPackageFolder)
    {
      // The folder can disappear between the lookup and this check; in that case the mail is not
      // altered.
      if (Directory.Exists(pPackageFolder.FullName))
      {
        Package.Deserialize(pPackageFolder, out pPackage);
        return pPackage != null;
      }
      return false;
    }

    private void AlterSentItem(Outlook.MailItem pMailItem, Package pPackage)
    {
      var alterSentMail = new System.Threading.SendOrPostCallback(dummy =>
      {
        // The package's expanded-recipient count is passed to both AlterBody and AttachLinksFile.
        var oldRecipientsCount = pPackage.ExpandedRecipients.Length;
        var email = new Email(pMailItem);

        // IRM permission is revoked before editing and restored after, just before Save.
        if (_securityManager.IrmSupported(email))
        {
          _securityManager.RevokeIrmPermission(email);
        }

        email.Attachments.Remove(false, pPackage);
        // Clears the existing recipients so the mail ends up listing only the package's expanded
        // recipients.
        email.Recipients.Remove();
        foreach (var recipient in pPackage.ExpandedRecipients)
        {
          email.Recipients.Add(recipient);
        }

        email.Body.AlterBody(pPackage, oldRecipientsCount, pSentItem: true);

        email.Attachments.AttachLinksFile(pPackage, oldRecipientsCount, pSentItem: true);

        email.Properties.RemoveProperty(Properties.PackageGuidTag);

        if (_securityManager.IrmSupported(email))
        {
          _securityManager.RestoreIrmPermission(email);
        }

        email.Save();

        // The package folder and its view are removed only after the altered mail has been saved.
        RemovePackage(pPackage);
      });

      Addin.SyncContext.Send(alterSentMail, null);
    }

    [SuppressMessage("Microsoft.Mobility", "CA1404:CallGCKeepAliveWhenUsingNativeResources",
      Justification = "pPackage.View does not contain unmanaged resources, pPackage contains a byte[] only.")]
    private void RemovePackage(Package pPackage)
    {
      // Deletes the folder first, then hides the package view and disposes it.
      _workspace.RemovePackageFolder(pPackage);
      pPackage.View.DisplayView(false);
      pPackage.View.DisposeView();
    }
  }
}
