using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using SharedAddin.GUI;
using SharedAddin.Log;
using SharedAddin.Resources;

namespace SharedAddin
{
    /// <summary>
    /// Contains helper methods for launching our
    /// local or remote help guide. Local help
    /// properties are discovered at runtime.
    /// </summary>
    public static class HelpGuide
	{
        private const string KNOWLEDGEBASE_URL = "http://kb.example";
        private const string BROWSER_PROCESS_NAME = "iexplore.exe";
        /// <summary>
        /// Underscore form, because culture names have "-" replaced by "_" when folders are looked
        /// up, so "en-US" maps to "en_US".
        /// </summary>
        private const string FALLBACK_CULTURE_NAME = "en_US";

        // Used to compose folder paths
        private const string ROOT_FOLDER_NAME = "help";

        /// <summary>
        /// Every ARTICLE value needs an entry, because GetReference indexes the map directly and a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ARTICLE, string> _articlesMap;
        private static string _rootFolderPath;

	    public enum ARTICLE
	    {
            INDEX_PAGE,
            WHAT_IS_THIS_RECOVER_EMAIL,
            CHANGING_THE_MESSAGE_FORMAT
	    }

        static HelpGuide()
        {
            _articlesMap = new Dictionary<ARTICLE, string>
            {
                { ARTICLE.INDEX_PAGE, "index.htm" },
                { ARTICLE.WHAT_IS_THIS_RECOVER_EMAIL, "what_is_this--recover_email.htm" },
                { ARTICLE.CHANGING_THE_MESSAGE_FORMAT, "changing_the_message_format.htm" }
            };
            // Localized guides live in per-culture folders under "help" beside the assembly.
            _rootFolderPath = Path.Combine(Assembly.AssemblyPath, ROOT_FOLDER_NAME);
        }

        /*
         * Name: GetReference
         * Parameters:
         *      pArticle: Id of the knowledgebase article
         *      to look up
         * Returns:
         *      URI of the referenced article using the
         *  client's language, or a default.
         * */
        public static string GetReference(ARTICLE pArticle)
        {
            // Builds a file path without checking that the file exists. A missing page shows up
            // only when the browser is launched.
            string localizedHelpPath = GetLocalizedHelpGuideRoot();
            return Path.Combine(localizedHelpPath, _articlesMap[pArticle]);
        }


        /*
         * Name: LaunchKnowledgebase
         * */
        public static void LaunchKnowledgebase()
        {
            try
            {
                // Always starts Internet Explorer rather than the default browser. Failures are
                // only logged, and the user sees no message.
                Process.Start(BROWSER_PROCESS_NAME, KNOWLEDGEBASE_URL);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Launching knowledgebase", ex);
            }
        }

        /*
         * Name: LaunchHelpGuide
         * Parameters:
         *      pArticleReference: Uri to the article
         *      to launch in the default browser
         * */
        public static void LaunchHelpGuide(string pArticleReference)
        {
            // The culture is read before the try block so its English name can go into the error
            // message. An exception here is not caught in this method.
            CultureInfo outlookCulture = GetOutlookHelpGuideCulture();
            try
            {
                Process.Start(BROWSER_PROCESS_NAME, pArticleReference);
            }
            catch (Exception ex)
            {
                OutlookMessageBox.ShowModal(
                        String.Format(Resources.HelpGuide.HelpGuideNotFoundMessage, outlookCulture.EnglishName),
                        Resources.HelpGuide.HelpGuideNotFoundCaption,
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                Logger.Log.Error(String.Format("Launching help guide page {0}", pArticleReference), ex);
            }
        }

        /*
         * Name: LaunchHelpGuide
         * Parameters:
         *      pArticle: Known article to launch
         * */
        public static void LaunchHelpGuide(ARTICLE pArticle)
        {
            string articleReference = GetReference(pArticle);
            LaunchHelpGuide(articleReference);
        }


        private static CultureInfo GetOutlookHelpGuideCulture()
        {
            // Uses Outlook's help language. The CultureInfo constructor throws if the id is not a
            // known culture.
            int outlookLanguageId = Addin.Application.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDHelp);
            return new CultureInfo(outlookLanguageId);
        }

        /*
         * Name: GetLocalizedHelpGuideRoot
         * Returns:
         *      A string representing the localized help
         *  guide root path or the default if none is found.
         * */
        private static string GetLocalizedHelpGuideRoot()
        {
            // Lookup order: for "fr-CA" it tries help\fr_CA, then help\fr, then help\en_US. LCID
            // 1033 returns en_US without touching the disk.
            CultureInfo outlookCulture = GetOutlookHelpGuideCulture();

            // Culture id 1033 (English - United States) uses the default guide
            if (outlookCulture.LCID == 1033)
            {
                return Path.Combine(_rootFolderPath, FALLBACK_CULTURE_NAME);
            }

            // Attempt to find the culture specific guide
            string localizedPath = Path.Combine(_rootFolderPath, outlookCulture.Name.Replace("-", "_"));
            if (Directory.Exists(localizedPath))
            {
                return localizedPath;
            }

            // If no culture specific guide exists attempt to find one for the neutral culture
            if (!outlookCulture.IsNeutralCulture)
            {
                localizedPath = Path.Combine(_rootFolderPath, outlookCulture.TwoLetterISOLanguageName);
                if (Directory.Exists(localizedPath))
                {
                    return localizedPath;
                }
            }

            // If neither exist use the default
            return Path.Combine(_rootFolderPath, FALLBACK_CULTURE_NAME);
        }
    }
}
