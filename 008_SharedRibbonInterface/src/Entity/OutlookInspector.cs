/*
 * Lets an inspector open surrogate attachments itself. The constructor subscribes to the mail
 * item's BeforeAttachmentRead event when the base class supplies one. For attachments whose
 * display name ends with the surrogate suffix, the handler opens the matching local file with its
 * default program. Any failure is logged, and Outlook continues normally.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Log;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace SharedRibbonInterface.Entity
{
  class OutlookInspector : SharedAddin.Entity.OutlookInspector
  {
    public OutlookInspector(Inspector pInspector)
      : base(pInspector)
    {
      if (_mailItem != null)
        _mailItem.BeforeAttachmentRead += BeforeAttachmentRead;
    }

    //This should only happen in Classic Mode, on attachments created by protection
    void BeforeAttachmentRead(Attachment pAttachment, ref bool pCancel)
    {
      try
      {
        if (pAttachment.DisplayName.EndsWith(SurrogateAttachments.Suffix))
        {          
          var internalFile = SurrogateAttachments.GetSurrogatePath(pAttachment);
          if (File.Exists(internalFile))
          {
            Process.Start(internalFile);
            // Cancelling only after the launch stops Outlook from also reading the attachment; if
            // the file is missing, pCancel stays false and Outlook proceeds.
            pCancel = true;
          }
        }
      }
      catch (System.Exception ex)
      {
        Logger.Log.Error(string.Format("Launching attachment {0}", pAttachment.DisplayName), ex);
      }
    }
  }
}
