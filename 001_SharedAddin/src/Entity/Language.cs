namespace SharedAddin.Entity
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using log4net;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Interop.Word;
    using Log;

    #endregion

    /// <summary>
    /// This class represents a language, used when detecting the language in an email.
    /// </summary>
    public class Language
    {
        #region Private Properties

        /// <summary>
        /// This is the unknown language.
        /// </summary>
        private const int UNKNOWN_LANGUAGE_ID = 9999999;

        /// <summary>
        /// This is the mail item.
        /// </summary>
        private readonly MailItem _mailItem;

        /// <summary>
        /// This is the email.
        /// </summary>
        private readonly Email _email;

        #endregion

        /// <summary>
        /// This is the constructor for this class.
        /// </summary>
        /// <param name="pMailItem">This is the mail item.</param>
        /// <param name="pEmail">This is the email.</param>
        public Language(MailItem pMailItem, Email pEmail)
        {
            // The mail item and the email are held as given; neither is checked for null here, so
            // a null surfaces as an exception inside Detect, which catches and logs it.
            _mailItem = pMailItem;
            _email = pEmail;
        }

        /// <summary>
        /// This method detects the language of the email, if Word is used as the editor.
        /// </summary>
        /// <param name="pLanguage">This is the language ID as a string.</param>
        /// <returns>True if the language is detected, false otherwise.</returns>
        public bool Detect(ref string pLanguage)
        {
            try
            {
                // Reading the inspector and casting the Word editor can throw COM errors; the
                // catch below turns any failure into a false result rather than stopping the
                // caller.
                Inspector inspector = _mailItem.GetInspector;
                // Detection only runs under the Word editor; for any other editor pLanguage is
                // left untouched and the method returns false without logging.
                if (inspector.IsWordMail())
                {
                    // The -1 sentinel from GetMostPrevalentLanguage means no sentence produced a
                    // usable language, and it must not reach the CultureInfo constructor.
                    int languageFound = this.GetMostPrevalentLanguage((Document)inspector.WordEditor);
                    if (languageFound != -1)
                    {
                        // The Word language id is used directly as a culture LCID, so for example
                        // 1033 yields the name "en-US" that is written back through pLanguage.
                        CultureInfo cInfo = new CultureInfo(languageFound);
                        pLanguage = cInfo.Name;
                        Logger.Log.Info(string.Format("Language detected {0} [{1}]", cInfo.EnglishName, cInfo.Name));
                        return true;
                    }

                    Logger.Log.Info("Language not detected");
                }
            }
            catch (System.Exception caughtException)
            {
                Logger.Log.Error("Language detection", caughtException);
            }

            return false;
        }

        #region Private Methods

        /// <summary>
        /// This method gets the most prevalent language from the document passed in.
        /// </summary>
        /// <param name="pDocument">This is the Word document.</param>
        /// <returns>This is the most prevalent language in the Word document passed in.</returns>
        private int GetMostPrevalentLanguage(Document pDocument)
        {
            // Maps a language id to the number of sentence windows in which it was the detected
            // language.
            Dictionary<int, int> detectedLanguages = new Dictionary<int, int>();

            // The selection of this document's own window is moved below and restored to the
            // user's position afterwards.
            Microsoft.Office.Interop.Word.Selection wordSelection = pDocument.ActiveWindow.Selection;
            int originalStart = wordSelection.Start;
            int originalEnd = wordSelection.End;

            object unitType = WdUnits.wdSentence;
            object unitCount = 1;

            // set the start and end to be the same - both at 0
            wordSelection.SetRange(0, 0);

            // The selection slides through the body one sentence at a time: the end advances a
            // sentence, the range is scored, then the start advances a sentence. The loop stops
            // when MoveStart can no longer move, which is at the end of the document.
            try
            {
            do
            {
                // extend the end one sentence at a time
                wordSelection.MoveEnd(ref unitType, ref unitCount);

                // has Word detected a language for the range - if not, detect it
                if (!wordSelection.LanguageDetected)
                {
                    // DetectLanguage is only requested when Word has not already detected a
                    // language for the range, which avoids repeating the work for text Word has
                    // already classified.
                    wordSelection.DetectLanguage();
                }

                // what is the detected language
                int languageFound = (int)wordSelection.LanguageID;

                // get the word count for the current range
                int wordCount = this.GetWordCount(wordSelection);

                // A sentence is counted only when detection succeeded, it holds at least one real
                // word, and the id is not the unknown marker, so blank lines and unrecognised text
                // never win the vote.
                if (wordSelection.LanguageDetected &&
                    wordCount > 0 &&
                    languageFound != UNKNOWN_LANGUAGE_ID)
                {
                    // increment the number of ranges found for the detected language
                    if (detectedLanguages.ContainsKey(languageFound))
                    {
                        // increment the count
                        detectedLanguages[languageFound]++;
                    }
                    else
                    {
                        // add the new language
                        detectedLanguages.Add(languageFound, 1);
                    }
                }
            }
            while (wordSelection.MoveStart(ref unitType, ref unitCount) > 0);
            }
            finally
            {
                // put the user's caret and selection back where they were
                wordSelection.SetRange(originalStart, originalEnd);
            }

            // sort the languages by their count in descending order
            var sortedLanguages = detectedLanguages.Keys.OrderByDescending(k => detectedLanguages[k]);

            // No counted sentences at all, such as an empty body, gives -1 here. When two
            // languages tie on count, the winner is whichever OrderByDescending happens to place
            // first.
            if (sortedLanguages.Count() > 0)
            {
                return sortedLanguages.First();
            }
            else
            {
                // language not detected
                return -1;
            }
        }

        /// <summary>
        /// This method gets a count of the words in the range passed in.
        /// </summary>
        /// <param name="pSelection">This is a Word selection.</param>
        /// <returns>This is a count of the words.</returns>
        private int GetWordCount(Microsoft.Office.Interop.Word.Selection pSelection)
        {
            // Paragraph marks appear in Words as ranges whose text is "\r"; they are excluded so a
            // bare line break does not count as a word.
            IEnumerable<Range> selectionRange = pSelection.Words.Cast<Range>().Where(r => r.Text != "\r");
            return selectionRange.Count();
        }

        #endregion
    }
}
