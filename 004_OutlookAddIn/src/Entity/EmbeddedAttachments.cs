/*
 * Decides whether an Outlook attachment counts as embedded, reading three MAPI properties through
 * its PropertyAccessor. A by-value attachment marked hidden counts as embedded. So does an OLE
 * attachment. So does any attachment with a non-empty content ID or content location. A property
 * that cannot be read becomes null instead of an error, so a missing property simply does not
 * count. Each decision is logged together with the attachment's display name.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Log;

namespace OutlookAddIn.Entity {
    public class EmbeddedAttachments : IEmbeddedAttachments {
        private const string SCHEMA_PREFIX = "http://schemas.microsoft.com/mapi/proptag/";
        private const string PR_ATTACH_CONTENT_LOCATION = "http://schemas.microsoft.com/mapi/proptag/0x3713001E";
        private const string PR_ATTACHMENT_HIDDEN = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
        private const string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";

        public bool IsEmbedded(object pAttachment) {
            bool isEmbedded = false;
            // pAttachment must be an Outlook Attachment. Anything else makes this cast null, and
            // the next line then throws.
            global::Microsoft.Office.Interop.Outlook.Attachment attachment = pAttachment as global::Microsoft.Office.Interop.Outlook.Attachment;
            PropertyAccessor propertyAccessor = attachment.PropertyAccessor;
            string contentId = GetPropertyOrNull (propertyAccessor, PR_ATTACH_CONTENT_ID) as string;
            string contentLocation = GetPropertyOrNull (propertyAccessor, PR_ATTACH_CONTENT_LOCATION) as string;
            // A null or non-boolean value gives a null bool?, which the first check treats as not
            // hidden.
            bool? hidden = GetPropertyOrNull (propertyAccessor, PR_ATTACHMENT_HIDDEN) as bool?;
            // The checks are tried in order, and the first one that matches decides the result.
            if (attachment.Type == global::Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue && hidden.HasValue && hidden.Value) {
                isEmbedded = true;
            }
            else if (attachment.Type == global::Microsoft.Office.Interop.Outlook.OlAttachmentType.olOLE) {
                isEmbedded = true;
            }
            else if (! string.IsNullOrEmpty (contentId) || ! string.IsNullOrEmpty (contentLocation)) {
                isEmbedded = true;
            }
            Logger.Log.Info (string.Format ("IsEmbedded returning {0} for attachment {1}", isEmbedded.ToString (), attachment.DisplayName));
            return isEmbedded;
        }

        /// <summary>
        /// A COMException raised while reading the property becomes null. Any other exception still
        /// propagates.
        /// </summary>
        private static object GetPropertyOrNull(PropertyAccessor propertyAccessor, string schemaName) {
            try {
                return propertyAccessor.GetProperty (schemaName);
            }
            catch (global::System.Runtime.InteropServices.COMException) {
                return null;
            }
        }
    }
}
