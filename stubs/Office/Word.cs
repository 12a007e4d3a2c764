// Stand-in for Word's object model (Microsoft.Office.Interop.Word) as Outlook's mail editor: only
// the selection, sentence moves and language detection that the add-in calls. OfficeStandIn
// (ModelWord.cs) implements them over a mail's plain text.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    public interface Document
    {
        Window ActiveWindow { get; }
    }

    public interface Window
    {
        Selection Selection { get; }
    }

    public interface Range
    {
        string Text { get; }
    }

    public interface Words : IEnumerable
    {
        int Count { get; }
    }

    public interface Selection
    {
        void DetectLanguage();
        int MoveEnd(ref object Unit, ref object Count);
        int MoveStart(ref object Unit, ref object Count);
        void SetRange(int Start, int End);
        int Start { get; }
        int End { get; }
        bool LanguageDetected { get; }
        WdLanguageID LanguageID { get; }
        Words Words { get; }
    }

    public enum WdLanguageID
    {
        wdGerman = 1031,
        wdEnglishUS = 1033,
        wdFrench = 1036,
        wdSpanishModernSort = 3082,
        wdUndefined = 9999999
    }

    public enum WdUnits { wdSentence = 3 }
}
