/*
 * Decides whether an outgoing package is to be handled by the add-in and whether it gets a reply
 * invitation. A surrogate attachment settles the answer as true; otherwise, when the package has
 * files, the client policy's usage setting either forces the answer or sends it to the policy
 * checks on size, count and file type. The reply-invitation flag is then set from that answer, and
 * invites are always counted as meeting the criteria. Policy and settings singletons are cached
 * once and read under a lock on the policy.
 */
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Settings;
using SharedAddin.Util;

namespace SharedAddin.Processors
{
    static class CriteriaChecker
    {
        private static readonly ClientPolicy _clientPolicy;
        private static readonly AddinSettings _addinSettings;

        /// <summary>
        /// Caches the singletons once, so every call reads the same instances.
        /// </summary>
        static CriteriaChecker()
        {
            _clientPolicy = ClientPolicy.Instance;
            _addinSettings = AddinSettings.Instance;
        }

        public static bool MeetsCriteria(Email pEmail, Package pPackage)
        {
            bool meetsCriteria = false;

            // The assignment keeps the surrogate result: true skips the policy switch entirely,
            // false leaves meetsCriteria false unless the package has files.
            if (!(meetsCriteria = pEmail.Attachments.HasSurrogate()))
            {
                if (pPackage.Files != null && pPackage.Files.Length > 0)
                {
                    // Holding the lock on the policy object also covers the policy reads made
                    // inside MeetsPolicyCriteria.
                    lock (_clientPolicy)
                    {
                        switch (_clientPolicy.Settings.UsageRequired)
                        {
                            case USAGE_REQUIRED.AlWAYS:
                                meetsCriteria = true;
                                break;
                            case USAGE_REQUIRED.DONT_REQUIRE:
                                meetsCriteria = false;
                                break;
                            case USAGE_REQUIRED.BASED_ON_POLICY:
                                meetsCriteria = MeetsPolicyCriteria(pPackage);
                                break;
                            default:
                                meetsCriteria = false;
                                break;
                        }
                    }
                }
            }

            // Runs before the invite override, so the reply decision uses the policy result and
            // not the forced true given to invites.
            SetAsReplyInvite(pPackage, meetsCriteria);

            if (pPackage.IsInvite())
                meetsCriteria = true;

            return meetsCriteria;
        }

        private static void SetAsReplyInvite(Package pPackage, bool pMeetsCriteria)
        {
            bool hasFiles = pPackage.Files != null && pPackage.Files.Length > 0;
            bool accountReply = (pPackage.Settings.AccountInvitation && hasFiles);

            // Since && binds tighter than ||, the flag is set when the format is not rich text and
            // the link is ALWAYS, or when the link is WHEN_MANAGED and either the criteria were
            // met or account invitations are on with files present. The flag is only ever set to
            // true here, never cleared.
            if (pPackage.EmailFormat != Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText &&
                pPackage.Settings.ReplyLinkIncluded == REPLY_LINK_INCLUDED.ALWAYS ||
                (pPackage.Settings.ReplyLinkIncluded == REPLY_LINK_INCLUDED.WHEN_MANAGED && (pMeetsCriteria || accountReply)))
                pPackage.Settings.ReplyInvitation = true;
        }

        private static bool MeetsPolicyCriteria(Package pPackage)
        {
            decimal packageSize = pPackage.Size;

            // Each check returns 0 or 1 and is ORed in, so the value ends as 1 when any enabled
            // check passes. With all three checks disabled it stays 0 and the result is false; for
            // example, a failing size check and a passing type check still give true.
            int NumberOfCriteriaMet = 0;
            if (_clientPolicy.Settings.TotalFileSizeEnabled)
                NumberOfCriteriaMet |= PassesFileSizeCheck(packageSize); ;
            if (_clientPolicy.Settings.NumberOfAttachmentsEnabled)
                NumberOfCriteriaMet |= PassesNumberOfAttachmentsCheck(pPackage);
            if (_clientPolicy.Settings.FileTypeEnabled && pPackage.Files != null)
                NumberOfCriteriaMet |= PassesFileTypeCheck(pPackage);
 
            return 1 == NumberOfCriteriaMet;
        }

        /// <summary>
        /// Checks the size of the package being sent against the user/global package size configuration setting
        /// </summary>
        /// <returns>1 if check passed, 0 if check failed</returns>
        private static int PassesFileSizeCheck(decimal pPackageSize)
        {
            var sizeMultiple = _clientPolicy.Settings.TotalFileSizeUnit.ToString();

            // The configured size and unit are joined into text such as "10 MB" and converted back
            // to bytes by IOUtils.
            decimal cutoffInBytes = IOUtils.FileSizeInBytesFromFormatted(string.Format("{0} {1}",
                                                                            _clientPolicy.Settings.TotalFileSize,
                                                                            sizeMultiple), false);
            // The check passes at the cutoff itself, not only above it.
            return pPackageSize >= cutoffInBytes ? 1 : 0;
        }

        /// <summary>
        /// Checks the number of files in the package against the number of attachments
        /// defined in the client policy.
        /// </summary>
        /// <returns>1 if check passed, 0 if check failed</returns>
        private static int PassesNumberOfAttachmentsCheck(Package pPackage)
        {
            int numAttachments = 0;
            int numberOfAttachmentsConfigured = _clientPolicy.Settings.NumberOfAttachments;

            // A package without a file list counts as zero attachments.
            if (pPackage.Files != null)
                numAttachments = pPackage.Files.Length;

            // For example, three files against a setting of 3 passes; a setting of 0 lets any
            // package pass.
            return numAttachments >= numberOfAttachmentsConfigured ? 1 : 0;
        }

        /// <summary>
        /// Checks the files in the package to see if any of them meet the file type
        /// criteria.  The criteria is defined in the client policy.
        /// </summary>
        /// <returns>1 if check passed, 0 if check failed</returns>
        private static int PassesFileTypeCheck(Package pPackage)
        {
            string[] allowedTypes = _clientPolicy.Settings.FileTypes;
            // Returns 1 at the first file whose extension matches any allowed type, compared in
            // lower case. Files with no extension are skipped, and a null or empty allowed list
            // means no file can match. The caller calls this only when Files is not null.
            foreach (PackageFile file in pPackage.Files)
            {
                string extension = IOUtils.GetFileExtension(file.Name);

                if (extension.Length > 0)
                {
                    if (allowedTypes != null && allowedTypes.Length > 0)
                    {
                        foreach (string type in allowedTypes)
                        {
                            if (extension.ToLower().Equals(type.ToLower()))
                            {
                                return 1;
                            }
                        }
                    }
                }
            }
            return 0;
        }
    }
}
