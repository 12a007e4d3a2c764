namespace SharedAddin.Entity
{
    /// <summary>
    ///     Static methods to retrieving information about Outlook
    /// </summary>
    public static class OutlookDetails
    {
        #region Get Methods

        /// <summary>
        ///     Return the Outlook major version as an integer
        /// </summary>
        /// <param name="pVersion">String representation of the full version number</param>
        /// <returns>Integer containing the Outlook major version if it can be parsed, -1 otherwise</returns>
        public static int GetMajorVersion(string pVersion)
        {
            int outlookMajorVersion = 0;
            // Example: "16.0.4266.1001" gives 16. A null string throws here instead of returning
            // -1.
            string[] splitString = pVersion.Split(new[] { '.' });

            // outlookMajorVersion is overwritten by TryParse, so its initial 0 is never returned;
            // any text that is not an integer in the first segment gives -1.
            if (splitString.Length > 0 && int.TryParse(splitString[0], out outlookMajorVersion))
            {
                return outlookMajorVersion;
            }

            return -1;
        }

        #endregion

        #region Display Methods

        /// <summary>
        ///     Return the Outlook version as a string suitable for external display
        /// </summary>
        /// <param name="pVersion">String representation of the full version number</param>
        /// <returns>String containing external display for the Outlook version</returns>
        public static string GetDisplayVersion(string pVersion)
        {
            // Only these prefixes are recognized; 11 is displayed even though the factories have
            // no branch for version 11 specifically.
            if (pVersion.StartsWith(@"16."))
            {
                return $@"{PRODUCT_NAME} 2016";
            }
            else if (pVersion.StartsWith(@"15."))
            {
                return $@"{PRODUCT_NAME} 2013";
            }
            else if (pVersion.StartsWith(@"14."))
            {
                return $@"{PRODUCT_NAME} 2010";
            }
            else if (pVersion.StartsWith(@"12."))
            {
                return $@"{PRODUCT_NAME} 2007";
            }
            else if (pVersion.StartsWith(@"11."))
            {
                return $@"{PRODUCT_NAME} 2003";
            }

            return @"unknown";
        }

        #endregion

        #region Data Members

        /// <summary>
        ///     Outlook product name for display
        /// </summary>
        private const string PRODUCT_NAME = @"Outlook";

        #endregion
    }
}
