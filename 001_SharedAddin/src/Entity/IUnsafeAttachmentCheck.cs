/*
 * Contract that decides whether one Outlook attachment counts as unsafe.
 */
using Microsoft.Office.Interop.Outlook;
namespace SharedAddin.Entity
{
    public interface IUnsafeAttachmentCheck
    {
        bool IsUnsafeAttachment(Attachment pAttachment);
    }
}
