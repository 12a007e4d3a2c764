/*
 * Serializable invitation template with HTML, text, subject and culture strings. Equality compares
 * all four strings, while ordering uses only Culture, ignoring case. CompareTo can therefore
 * return 0 for two objects that Equals calls different.
 */
using System;
using System.Xml.Serialization;

namespace SharedAddin.Settings
{
    [Serializable]
    public class SampleInvitation : IEquatable<SampleInvitation>, IComparable<SampleInvitation>
    {

        public String HTML { get; set; }
        public string Text { get; set; }
        public string Subject { get; set; }
        public string Culture { get; set; }
        
        public SampleInvitation()
        {
            
        }
        
        public SampleInvitation(String pHTML, String pText, String pSubject, String pCulture)
        {
            HTML = pHTML;
            Text = pText;
            Subject = pSubject;
            Culture = pCulture;
        }

        public delegate string Translator(string pInput);
        
        /// <summary>
        /// The translator is applied to each of the four strings, including Culture, and must
        /// accept the null values a new instance has.
        /// </summary>
        public void TranslateMembers(Translator pTranslate)
        {
            HTML = pTranslate(HTML);
            Text = pTranslate(Text);
            Subject = pTranslate(Subject);
            Culture = pTranslate(Culture);
        }
        
        #region IEquatable

        public override int GetHashCode()
        {
            // XOR of the four hash codes, with null counting as 0, so objects equal under Equals
            // always hash alike.
            return (HTML == null ? 0 : HTML.GetHashCode()) ^ (Text == null ? 0 : Text.GetHashCode()) ^
                   (Subject == null ? 0 : Subject.GetHashCode()) ^ (Culture == null ? 0 : Culture.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as SampleInvitation;
            // Null or any other type gives false.
            return (rhs != null) && Equals(rhs);
        }

        public bool Equals(SampleInvitation pOther)
        {
            if (ReferenceEquals(pOther, null)) { return false;  }
            if (ReferenceEquals(this, pOther)) { return true; }
            // Runtime types must match exactly, so an instance of a subclass never equals an
            // instance of this class.
            if (GetType() != pOther.GetType()) { return false; }

            /* Now it's Invitation */
            if (HTML != pOther.HTML) return false;
            // The string operators compare ordinally and case-sensitively, and null equals only
            // null.
            if (Text != pOther.Text) return false;
            if (Subject != pOther.Subject) return false;
            if (Culture != pOther.Culture) return false;

            return true;
        }

        public int CompareTo(SampleInvitation pOther)
        {
            if (pOther == null)
            {
                // A null argument sorts before this instance.
                return 1;
            }

            // Compares ignoring case; a null Culture sorts before any non-null one.
            return String.Compare(Culture, pOther.Culture, true);
        }

        #endregion
    }
}
