using System;
using System.Security.Cryptography;

namespace SharedAddin.Util
{
    /// <summary>
    /// Protects the secrets the add-in stores (credentials, download passwords, the policy digest)
    /// with the Windows data protection API for the current user, so only that user can read them
    /// back. Protected text is Base64.
    /// </summary>
    internal static class Encryption
    {
        /// <summary>
        /// Encrypts pText for the current user. An empty or null text stays empty.
        /// </summary>
        public static string Protect(string pText)
        {
            if (string.IsNullOrEmpty(pText))
            {
                return string.Empty;
            }

            byte[] protectedBytes = ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(pText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Decrypts text made by Protect. An empty or null text stays empty.
        /// </summary>
        /// <exception cref="FormatException">pProtectedText is not Base64.</exception>
        /// <exception cref="CryptographicException">pProtectedText was not protected for this user.</exception>
        public static string Unprotect(string pProtectedText)
        {
            if (string.IsNullOrEmpty(pProtectedText))
            {
                return string.Empty;
            }

            byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(pProtectedText), null, DataProtectionScope.CurrentUser);
            return System.Text.Encoding.UTF8.GetString(plainBytes);
        }
    }
}
