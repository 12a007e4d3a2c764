/*
 * Reports an attachment as unsafe only when Outlook's block level for it is the level that blocks
 * opening; every other level yields false.
 */
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace SharedRibbonInterface.Entity
{
  class UnsafeAttachmentCheck : IUnsafeAttachmentCheck
  {
    public bool IsUnsafeAttachment(Attachment pAttachment)
    {
      return (pAttachment.BlockLevel == OlAttachmentBlockLevel.olAttachmentBlockLevelOpen);
    }
  }
}
