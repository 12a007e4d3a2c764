using Microsoft.Office.Interop.Outlook;
using Redemption;
using SharedAddin.Log;

namespace SharedAddin.Entity
{
    /// <summary>
    /// Provides handling for embedded attachments.
    /// </summary>
    public class EmbeddedAttachments
    {
        /// <summary>
        /// These are MAPI property tags: the high word is the property ID and the low word is the
        /// type (001E is a string, 000B is a boolean).
        /// </summary>
        private const int PR_ATTACH_CONTENT_LOCATION = 0x3713001E;
        private const int PR_ATTACHMENT_HIDDEN = 0x7FFE000B;
        private const int PR_ATTACH_CONTENT_ID = 0x3712001E;
        private readonly MailItem _mailItem;

        /// <summary>
        /// Provides handling for embedded attachments
        /// </summary>
        /// <param name="pMailItem">The mail item the action will be performed on</param>
        public EmbeddedAttachments(MailItem pMailItem)
        {
            _mailItem = pMailItem;
        }

        /// <summary>
        /// Determine if an attachment is an embedded attachment (such as those inserted directly into the body of a message)
        /// </summary>
        /// <param name="pAttachment">The attachment to test whether it is an embedded attachment</param>
        /// <returns>
        /// <c>true</c> If the attachment is embedded; otherwise <c>false</c>.
        /// </returns>
        public bool IsEmbedded(RDOAttachment pAttachment)
        {
            bool isEmbedded = false;
            // The as-casts give null when a property is absent or has another type, so a missing
            // property fails the tests below.
            string conentId = pAttachment.Fields[PR_ATTACH_CONTENT_ID] as string;
            string conentLocation = pAttachment.Fields[PR_ATTACH_CONTENT_LOCATION] as string;
            bool? hidden = pAttachment.Fields[PR_ATTACHMENT_HIDDEN] as bool?;

            //From MSDN for PR_ATTACHMENT_HIDDEN:      
            /*TRUE if the attachment is to be ignored for some application purposes. Mail user agent (MUA) clients set this property to TRUE when an attachment is an embedded binary large object (BLOB).
            Account this for Lotus Notes clients
            RTF is a special case.  For some reason RTF avoids getting embedded even if it has PR_ATTACH_CONTENT_ID, PR_ATTACH_CONTENT_LOCATION, and PR_ATTACHMENT_HIDDEN is TRUE.
            For what its worth, the .msg stores RTF as WrappedRTF.rtf and does not set PR_ATTACH_CONTENT_LOCATION nor PR_ATTACHMENT_HIDDEN.  RTF is not emebedded in the .msg
            It would appear that email editors (e.g. Outlook and other editors) consider RTF a special case to avoid considering it embedded and this is to present a rich view of 
            Email content for body types such as HTML, RTF, and possibly others.             
             */
            if (pAttachment.Type == rdoAttachmentType.olByValue && hidden != null && (bool) hidden)
            {
                // A by-value attachment counts as embedded only when the hidden flag is present
                // and true; a null flag means it is not set.
                isEmbedded = true;
            }
            else if (pAttachment.Type == rdoAttachmentType.olOLE)
            {
                // OLE attachments always count as embedded, whatever their other properties hold.
                isEmbedded = true;
            }
            /*The difference between a  PR_ATTACH_CONTENT_LOCATION and PR_ATTACH_CONTENT_ID is that a PR_ATTACH_CONTENT_LOCATION is a URI (e.g. http://somewhere.example/someimage.png), 
             whereas an  PR_ATTACH_CONTENT_ID is a content identifier (e.g.  17DF7974AD00F349B01943230CECF3CE). */
            else if (conentId != null || conentLocation != null)
            {
                // This is reached only by attachments not classified above. Either a content ID or
                // a content location is enough on its own.
                isEmbedded = true;
            }

            Logger.Log.Info(string.Format("IsEmbedded returning {0} for attachment {1}", isEmbedded, pAttachment.DisplayName));
            return isEmbedded;
        }
    }
}
