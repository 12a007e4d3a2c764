using System;

namespace SharedAddin.Util
{
    /// <summary>
    /// Base64 encoding of text (UTF-8), used to store message texts and file names safely in XML.
    /// A null text stays null, so absent members stay absent.
    /// </summary>
    internal static class Encoding
    {
        public static string Base64Encode(string pText)
        {
            if (pText == null)
            {
                return null;
            }

            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pText));
        }

        /// <exception cref="FormatException">pEncodedText is not Base64.</exception>
        public static string Base64Decode(string pEncodedText)
        {
            if (pEncodedText == null)
            {
                return null;
            }

            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(pEncodedText));
        }
    }
}
