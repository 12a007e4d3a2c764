// Stand-in for Word as Outlook's mail editor: a document over the mail's plain text, a selection
// that moves by sentences, and language detection by counting common words of a few languages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public class WordDocument : Document, Window
    {
        internal WordDocument(string pText)
        {
            Selection = new WordSelection(pText.Replace("\r\n", "\r").Replace('\n', '\r'));
        }

        /// <summary>
        /// The document serves as its own window here, whereas in Word a Document and its Window
        /// are separate objects.
        /// </summary>
        public Window ActiveWindow { get { return this; } }
        public Selection Selection { get; private set; }
    }

    internal class WordSelection : Selection
    {
        private static readonly Dictionary<WdLanguageID, string[]> CommonWords = new Dictionary<WdLanguageID, string[]>
        {
            { WdLanguageID.wdEnglishUS, new[] { "the", "and", "is", "are", "of", "to", "you", "with", "this", "please" } },
            { WdLanguageID.wdGerman, new[] { "der", "die", "das", "und", "ist", "nicht", "mit", "sie", "ich", "bitte" } },
            { WdLanguageID.wdFrench, new[] { "le", "la", "les", "et", "est", "vous", "avec", "pour", "une", "merci" } },
            { WdLanguageID.wdSpanishModernSort, new[] { "el", "los", "las", "y", "es", "usted", "con", "para", "una", "gracias" } }
        };

        private readonly string _text;
        private int _start;
        private int _end;

        internal WordSelection(string pText)
        {
            _text = pText;
            LanguageID = WdLanguageID.wdUndefined;
        }

        public int Start { get { return _start; } }
        public int End { get { return _end; } }
        public bool LanguageDetected { get; private set; }
        public WdLanguageID LanguageID { get; private set; }

        private string Text { get { return _text.Substring(_start, _end - _start); } }

        public Words Words
        {
            // Only runs of word characters and paragraph marks are counted, so punctuation is left
            // out, whereas Word's Words counts punctuation as words of its own.
            get { return new WordList(Regex.Matches(Text, @"\w+|\r")); }
        }

        public void SetRange(int pStart, int pEnd)
        {
            _start = Math.Max(0, Math.Min(pStart, _text.Length));
            _end = Math.Max(_start, Math.Min(pEnd, _text.Length));
            LanguageDetected = false;
        }

        /// <summary>
        /// Unit and count are ignored: the end always moves by one sentence and 1 or 0 comes back,
        /// whereas Word moves by the given unit and count. MoveStart below treats the start the
        /// same way.
        /// </summary>
        public int MoveEnd(ref object pUnit, ref object pCount)
        {
            if (_end >= _text.Length)
            {
                return 0;
            }
            _end = SentenceEnd(_end);
            LanguageDetected = false;
            return 1;
        }

        public int MoveStart(ref object pUnit, ref object pCount)
        {
            if (_start >= _text.Length)
            {
                return 0;
            }
            _start = SentenceEnd(_start);
            _end = Math.Max(_end, _start);
            LanguageDetected = false;
            return 1;
        }

        /// <summary>
        /// The language is picked from the four listed by which one's common words occur most often
        /// in the selection, not by Word's own detection. No hits leave wdUndefined, and a tie
        /// keeps the language met first.
        /// </summary>
        public void DetectLanguage()
        {
            var best = WdLanguageID.wdUndefined;
            var bestCount = 0;
            var words = Regex.Matches(Text.ToLowerInvariant(), @"\w+");
            foreach (var language in CommonWords)
            {
                var count = 0;
                foreach (Match word in words)
                {
                    if (Array.IndexOf(language.Value, word.Value) >= 0)
                    {
                        count++;
                    }
                }
                if (count > bestCount)
                {
                    best = language.Key;
                    bestCount = count;
                }
            }
            LanguageID = best;
            LanguageDetected = true;
        }

        /// <summary>
        /// Where the sentence at pFrom ends: after its closing punctuation or paragraph mark and
        /// the spaces that follow.
        /// </summary>
        private int SentenceEnd(int pFrom)
        {
            var match = new Regex(@"[^.!?\r]*([.!?]+|\r|$)[ \t]*").Match(_text, pFrom);
            var end = match.Index + match.Length;
            return end > pFrom ? end : _text.Length;
        }
    }

    internal class WordList : Words
    {
        private readonly List<Range> _words = new List<Range>();

        internal WordList(MatchCollection pWords)
        {
            foreach (Match word in pWords)
            {
                _words.Add(new WordRange(word.Value));
            }
        }

        public int Count { get { return _words.Count; } }

        public IEnumerator GetEnumerator()
        {
            return _words.GetEnumerator();
        }
    }

    internal class WordRange : Range
    {
        internal WordRange(string pText)
        {
            Text = pText;
        }

        public string Text { get; private set; }
    }
}
