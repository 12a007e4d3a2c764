/*
 * Holds the options for one package, seeded at construction from the merged client policy and the
 * add-in settings, and stamped with the creation time. Policy values are copied under a lock on
 * the ClientPolicy instance, the same lock its merge holds. A merge therefore cannot replace
 * Settings partway through the copy.
 */
using System;
using System.Xml.Serialization;
using PackageSettingsResources = SharedAddin.Resources.Settings.PackageSettings;

namespace SharedAddin.Settings
{
    [Serializable]
    
    public sealed class PackageSettings
    {
        /// <summary>
        /// Marked NonSerialized so binary serialization of a package leaves out both shared
        /// singletons.
        /// </summary>
        [NonSerialized]
        private readonly ClientPolicy _clientPolicy;
        
        [NonSerialized]
        private readonly AddinSettings _addinSettings;
        
        public bool ReceiveDownloadNotifications { get; set; }
        /// <summary>
        /// Properties not set by the constructor, such as this one, the invitations, the password
        /// and IsSecureMessage, start at their type defaults.
        /// </summary>
        public bool RequirePasswordForDownload { get; set; }
        public bool ManageEmbeddedAttachments { get; set; }
        public bool PickupAuthentication { get; set; }
        public bool SendPickupPageLinkOnly { get; set; }
        public bool LinkExpirationEnabled { get; set; }
        public bool ExpireLinkOnFirstVisit { get; set; }
        public bool AccountInvitation { get; set; }
        public bool ReplyInvitation { get; set; }
        public string PasswordForDownload { get; set; }
        public string Language { get; set; }
        public int LinkExpiration { get; set; }
        public DateTime SettingsUpdated { get; set; }
        public LINK_EXPIRATION_UNIT LinkExpirationUnit { get; set; }
        public REPLY_LINK_INCLUDED ReplyLinkIncluded { get; set; }
        public SEND_SECURE IsSecureMessage { get; set; }
        
        public PackageSettings()
        {
            this._clientPolicy = ClientPolicy.Instance;
            this._addinSettings = AddinSettings.Instance;

            lock (_clientPolicy)
            {
                ManageEmbeddedAttachments = _clientPolicy.Settings.ManageEmbeddedAttachments;
                PickupAuthentication = _clientPolicy.Settings.PickupAuthentication;
                LinkExpirationEnabled = _clientPolicy.Settings.LinkExpirationEnabled;
                LinkExpiration = _clientPolicy.Settings.LinkExpiration;
                LinkExpirationUnit = _clientPolicy.Settings.LinkExpirationUnit;
                ExpireLinkOnFirstVisit = _clientPolicy.Settings.ExpireLinkOnFirstVisit;
                ReplyLinkIncluded = _clientPolicy.Settings.ReplyLinkIncluded;    
            }
            
            lock (_addinSettings)
            {
                ReceiveDownloadNotifications = _addinSettings.ReceiveDownloadNotifications;
                SendPickupPageLinkOnly = _addinSettings.SendPickupPageLinkOnly;
                Language = _addinSettings.Language;
            }
            
            SettingsUpdated = DateTime.Now;
        }

        #region Link expiration

        /// <summary>
        /// A single resource string listing the units, split on UnitsDelimiter.
        /// </summary>
        public static readonly string LinkExpirationUnits = PackageSettingsResources.LinkExpirationUnits;

        #endregion

        #region TotalFileSize
        
        public static readonly string TotalFileSizeUnits = PackageSettingsResources.TotalFileSizeUnits;

        #endregion

        /// <summary>
        /// Char.Parse of a one-character string yields that character, a comma.
        /// </summary>
        public static readonly char UnitsDelimiter = Char.Parse(",");
    }
}
