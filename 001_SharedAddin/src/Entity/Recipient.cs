using System;
using Microsoft.Office.Interop.Outlook;

namespace SharedAddin.Entity
{
    /// <summary>
    ///     Represents an Outlook recipient and allows for serialization of such a recipient.
    /// </summary>
    [Serializable]
    public class Recipient
    {
        #region Constructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Recipient()
        {
        }

        /// <summary>
        ///     Constructs an Entity.Recipient.
        /// </summary>
        /// <param name="pType">Type of the recipient</param>
        /// <param name="pEmailAddress">Email address of the recipient</param>
        /// <param name="pDisplayName">Display name for the recipient</param>
        public Recipient(OlMailRecipientType pType, string pEmailAddress,
            string pDisplayName)
        {
            // Single and double quotes are stripped from both ends of each field, so a name such
            // as "Jo" becomes Jo before it is wrapped in quotes below.
            char[] characters = {'\'', '"'};
            Type = pType;
            if (!string.IsNullOrEmpty(pDisplayName))
                DisplayName = pDisplayName.Trim(characters);
            if (!string.IsNullOrEmpty(pEmailAddress))
                EmailAddress = pEmailAddress.Trim(characters);

            // The address is built once, from the trimmed values; setting DisplayName or
            // EmailAddress later does not update Rfc822Address.
            Rfc822Address = GetRfc822Address(DisplayName, EmailAddress);
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Gets the Rfc822Address
        /// </summary>
        /// <param name="pDisplayName">The display name</param>
        /// <param name="pEmailAddress">The email address</param>
        /// <returns></returns>
        private string GetRfc822Address(string pDisplayName, string pEmailAddress)
        {
            var rfc822Address = string.Empty;

            if (!string.IsNullOrEmpty(pDisplayName) &&
                !string.IsNullOrEmpty(pEmailAddress))
            {
                rfc822Address = $@"""{pDisplayName}"" <{pEmailAddress}>";
            }
            else if (!string.IsNullOrEmpty(pEmailAddress))
            {
                // Without a display name, the address itself is used as the name. Without an
                // address, the result stays an empty string, even if a name was given.
                rfc822Address = $@"""{pEmailAddress}"" <{pEmailAddress}>";
            }

            return rfc822Address;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the type of the recipient
        /// </summary>
        public OlMailRecipientType Type { get; set; }

        /// <summary>
        ///     Gets or sets the display name for the recipient
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        ///     Gets or sets the email address of the recipient
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        ///     Gets or sets the email address in an Rfc822 compliant format
        /// </summary>
        public string Rfc822Address { get; set; }

        #endregion
    }
}
