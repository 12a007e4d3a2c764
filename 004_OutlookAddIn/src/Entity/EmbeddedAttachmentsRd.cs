/*
 * Makes the same embedded-attachment decision as the Outlook-object version, but for Redemption
 * attachments, reading the same three properties through the RDOAttachment indexer by property
 * tag. Hidden by-value attachments, OLE attachments, and attachments with a content ID or content
 * location all count as embedded.
 */
using OutlookAddIn.Log;
using Redemption;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace OutlookAddIn.Entity {
    public class EmbeddedAttachmentsRd : IEmbeddedAttachments {
        private const int PR_ATTACH_CONTENT_LOCATION = 0x3713001E;
        private const int PR_ATTACHMENT_HIDDEN = 0x7FFE000B;
        private const int PR_ATTACH_CONTENT_ID = 0x3712001E;

        public bool IsEmbedded(object pAttachment) {
            bool isEmbedded = false;
            // The argument must be an RDOAttachment. Otherwise this cast gives null, and the
            // lookups below throw.
            RDOAttachment attachment = pAttachment as RDOAttachment;
            string contentId = attachment[PR_ATTACH_CONTENT_ID] as string;
            string contentLocation = attachment[PR_ATTACH_CONTENT_LOCATION] as string;
            // If the value is absent or not a boolean, hidden is null and the by-value rule does
            // not match.
            bool? hidden = attachment[PR_ATTACHMENT_HIDDEN] as bool?;
            if (attachment.Type == rdoAttachmentType.olByValue && hidden.HasValue && hidden.Value) {
                isEmbedded = true;
            }
            else if (attachment.Type == rdoAttachmentType.olOLE) {
                isEmbedded = true;
            }
            else if (!string.IsNullOrEmpty (contentId) || !string.IsNullOrEmpty (contentLocation)) {
                isEmbedded = true;
            }
            Logger.Log.Info (string.Format ("IsEmbedded returning {0} for attachment {1}", isEmbedded.ToString (), attachment.DisplayName));
            return isEmbedded;
        }
    }
}
