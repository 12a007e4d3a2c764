using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Util;
using Encoding = SharedAddin.Util.Encoding;

namespace SharedAddin.Settings
{
    /// <summary>
    /// Plain data holder for the organisation's sending rules, persisted as XML in the add-in
    /// folder. The parameterless constructor leaves every value at its type default and is what
    /// XmlSerializer and the server call use; only the file-name constructor fills in the defaults
    /// and the path.
    /// </summary>
    [Serializable]
    public sealed class PolicySettings : IEquatable<PolicySettings>
    {
        #region Constants

        private const string SERIALIZATION_VERSION = "1.0";
        private const int SERIALIZATION_BUFFER_SIZE = 1024;

        private const SERVER_UNAVAILABLE DEFAULT_SERVER_UNAVAILABLE_BEHAVIOR = SERVER_UNAVAILABLE.PROMPT;
        private const LINK_EXPIRATION_UNIT DEFAULT_LINK_EXPIRATION_UNIT = LINK_EXPIRATION_UNIT.WEEKS;
        private const REPLY_LINK_INCLUDED DEFAULT_REPLY_LINK_INCLUDED = REPLY_LINK_INCLUDED.DONT_INCLUDE;
        private const FILE_SIZE_UNIT DEFAULT_TOTAL_FILE_SIZE_UNIT = FILE_SIZE_UNIT.MB;
        private const USAGE_REQUIRED DEFAULT_USAGE_REQUIRED = USAGE_REQUIRED.AlWAYS;
        private const Boolean DEFAULT_REPLY_LINK_ENABLED = false;
        private const Boolean DEFAULT_REPLY_LINK_ENFORCED = false;
        private const Boolean DEFAULT_TOTAL_FILE_SIZE_ENABLED = false;
        private const Boolean DEFAULT_NUMBER_OF_ATTACHMENTS_ENABLED = false;
        private const Boolean DEFAULT_FILE_TYPES_ENABLED = false;
        private const Boolean DEFAULT_EXCLUDED_FILE_TYPES_ENABLED = false;
        private const Boolean DEFAULT_LINK_EXPIRATION_ENABLED = false;
        private const Boolean DEFAULT_EXPIRE_LINK_ON_FIRST_VISIT = false;
        private const Boolean DEFAULT_MANAGE_EMBEDDED_ATTACHMENTS_ENABLED = false;
        private const Boolean DEFAULT_PICKUP_AUTHENTICATION_ENABLED = false;
        private const Boolean DEFAULT_IGNORE_DIGEST_VALIDATION = true;
        private const Boolean DEFAULT_ENFORCE_RICH_TEXT_CONVERSION = false;
        private const Boolean DEFAULT_ACCOUNT_INVITES_ENABLED = false;
        private const Boolean DEFAULT_MAX_MESSAGE_SIZE_ENABLED = true;
        private const Boolean DEFAULT_MAX_PACKAGE_SIZE_ENABLED = false;
        /// <summary>
        /// 10485760 bytes = 10 * 1024 * 1024, that is 10 MiB.
        /// </summary>
        private const Int32 DEFAULT_MAX_MESSAGE_SIZE = 10485760;
        private const Int32 DEFAULT_NUMBER_OF_ATTACHMENTS = 10;
        private const Int32 DEFAULT_LINK_EXPIRATION = 2;
        private const Int32 DEFAULT_TOTAL_FILE_SIZE = 5;
        private const String DEFAULT_LANGUAGE = "en-US";
        private const String DEFAULT_LINKS_ATTACHMENT_PATTERN = "Package_${AttachmentNamePattern}.html";
        /// <summary>
        /// 2L * 1024 * 1024 * 1024 = 2,147,483,648 bytes (2 GiB). The long arithmetic avoids the
        /// Int32 overflow that 2 * 1024 * 1024 * 1024 would hit.
        /// </summary>
        private static readonly decimal DEFAULT_MAX_PACKAGE_SIZE = 2L * 1024 * 1024 * 1024;

        private readonly String[] DEFAULT_FILE_TYPES = new[] {"doc", "pdf"};
        private readonly String[] DEFAULT_EXCLUDED_FILE_TYPES = new[] { "exe", "vbs", "bat" };
        #endregion

        #region Fields
        private readonly String _policyFileName;
        #endregion

        /// <summary>
        /// Gets or sets the xml schema version.
        /// </summary>
        /// <value>
        /// The xml schema version.
        /// </value>
        public String Version { get; set; }

        /// <summary>
        /// Gets or sets the type of the sending option.
        /// </summary>
        /// <value>
        /// The type of the sending option.
        /// </value>
        public USAGE_REQUIRED UsageRequired { get; set; }

        /// <summary>
        /// When the sending policy is "always send packages" limits are applied.
        /// Gets or sets the attachment size unit.
        /// </summary>
        /// <value>
        /// The attachment size unit.
        /// </value>
        public FILE_SIZE_UNIT TotalFileSizeUnit { get; set; }

        /// <summary>
        /// When the sending policy is "always send packages" limits are applied.
        /// Gets or sets a value indicating whether [attachment size enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [attachment size enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean TotalFileSizeEnabled { get; set; }

        /// <summary>
        /// When the total file size is enabled limits are applied.
        /// Gets or sets the max attachment size.
        /// </summary>
        /// <value>
        /// The max attachment size.
        /// </value>
        public Int64 TotalFileSize { get; set; }

        /// <summary>
        /// When the sending policy is "always send packages" limits are applied.
        /// Gets or sets a value indicating whether [number of attachments enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [number of attachments enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean NumberOfAttachmentsEnabled { get; set; }

        /// <summary>
        /// When the number of attachemnts enabled limits are applied.
        /// </summary>
        /// <value>
        /// The number of attachments.
        /// </value>
        public Int32 NumberOfAttachments { get; set; }

        /// <summary>
        /// When the sending policy is "always send packages" limits are applied.
        /// Gets or sets <c>true</c> if [file type is enabled]; otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        /// <c>true</c> if [file type is enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean FileTypeEnabled { get; set; }

        /// <summary>
        /// When FileTypes enabled limits are applied.
        /// Gets or sets the file types.
        /// </summary>
        /// <value>
        /// The file types.
        /// </value>
        public String[] FileTypes { get; set; }

        /// <summary>
        /// Gets or sets <c>true</c> if [excluded file types enabled]; otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        /// <c>true</c> if [excluded file type enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean ExcludedFileTypeEnabled { get; set; }

        /// <summary>
        /// When ExcludedFileTypes enabled limits are applied.
        /// Gets or sets the file types excluded from sending.
        /// </summary>
        /// <value>
        /// The file types excluded.
        /// </value>
        public String[] ExcludedFileTypes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating which drop expiration unit to use when displaying time.
        /// </summary>
        /// <value>
        /// The link expiration unit.
        /// </value>
        public LINK_EXPIRATION_UNIT LinkExpirationUnit { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether [drop expiration enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [drop expiration enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean LinkExpirationEnabled { get; set; }

        /// <summary>
        /// Time to live for a package. After this amount of time elapse, the package is deleted from server.
        /// Gets or sets the drop expiration.
        /// </summary>
        /// <value>
        /// The drop expiration.
        /// </value>
        public Int32 LinkExpiration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [expire link on first visit].
        /// </summary>
        /// <value>
        /// <c>true</c> if [expire link on first visit]; otherwise, <c>false</c>.
        /// </value>
        public Boolean ExpireLinkOnFirstVisit { get; set; }

        /// <summary>
        /// Gets or sets the server unavailable behavior.
        /// </summary>
        /// <value>
        /// The server unavailable behavior.
        /// </value>
        public SERVER_UNAVAILABLE ServerUnavailableBehavior { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [manage embedded attachments].
        /// </summary>
        /// <value>
        /// <c>true</c> if [manage embedded attachments] is enabled; otherwise, <c>false</c>.
        /// </value>
        public Boolean ManageEmbeddedAttachments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [pickup authentication].
        /// </summary>
        /// <value>
        /// <c>true</c> if [pickup authentication]; otherwise, <c>false</c>.
        /// </value>
        public Boolean PickupAuthentication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [ignore digest validation].
        /// </summary>
        /// <value>
        /// <c>true</c> if [ignore digest validation]; otherwise, <c>false</c>.
        /// </value>
        public Boolean IgnoreDigestValidation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enforce rich text conversion].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enforce rich text conversion]; otherwise, <c>false</c>.
        /// </value>
        public Boolean EnforceRichTextConversion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [drop reply link included].
        /// </summary>
        /// <value>
        /// <c>true</c> if [drop reply link included]; otherwise, <c>false</c>.
        /// </value>
        public REPLY_LINK_INCLUDED ReplyLinkIncluded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [reply link enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [reply link enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean ReplyLinkEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [reply link enforced].
        /// </summary>
        /// <value>
        /// <c>true</c> if [reply link enforced]; otherwise, <c>false</c>.
        /// </value>
        public Boolean ReplyLinkEnforced { get; set; }

        /// <summary>
        /// Gets or sets the sample invitations.
        /// </summary>
        /// <value>
        /// The sample invitations.
        /// </value>
        public SampleInvitation[] SampleInvitations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [account__invites_enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [account_invites_enabled]; otherwise, <c>false</c>.
        /// </value>
        public Boolean AccountInvitesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the supported languages.
        /// </summary>
        /// <value>
        /// The languages.
        /// </value>
        public String[] Languages { get; set; }

        /// <summary>
        /// Gets or sets the default language to use when the user's language is not supported.
        /// </summary>
        /// <value>
        /// The default language.
        /// </value>
        public String DefaultLanguage { get; set; }

        /// <summary>
        /// Gets or sets the links pattern used when a attachment naming template is defined.
        /// </summary>
        /// <value>
        /// The attachments pattern.
        /// </value>
        public String LinksAttachmentPattern { get; set; }

        /// <summary>
        /// Indicates whether the MaxMessageSize limit is enabled.
        /// </summary>
        /// <value>
        /// The maximum message size is limited.
        /// </value>
        public Boolean MaxMessageSizeEnabled { get; set; }

        /// <summary>
        /// Max message size before SRP
        /// </summary>
        /// <value>
        /// The maximum message size (before SRP).
        /// </value>
        public Int64 MaxMessageSize { get; set; }

        /// <summary>
        /// Indicates whether the MaxPackageSize limit is enabled.
        /// </summary>
        /// <value>
        /// The maximum package size is limited.
        /// </value>
        public Boolean MaxPackageSizeEnabled { get; set; }

        /// <summary>
        /// Max Package file size (before SRP)
        /// </summary>
        /// <value>
        /// The maximum file size (before SRP).
        /// </value>
        public Decimal MaxPackageSize { get; set; }

        /// <summary>
        /// Gets the path where the policy settings are stored.
        /// </summary>
        /// <value>
        /// The policy path.
        /// </value>
        [XmlIgnore]
        public String PolicyPath { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySettings"/> class.
        /// </summary>
        public PolicySettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySettings"/> class.
        /// </summary>
        /// <param name="pPolicyFileName"> 
        /// The policy file name.
        /// </param>
        public PolicySettings(String pPolicyFileName)
        {
            Version = SERIALIZATION_VERSION;
            UsageRequired = USAGE_REQUIRED.AlWAYS;
            TotalFileSizeEnabled = DEFAULT_TOTAL_FILE_SIZE_ENABLED;
            TotalFileSize = DEFAULT_TOTAL_FILE_SIZE;
            TotalFileSizeUnit = DEFAULT_TOTAL_FILE_SIZE_UNIT;
            NumberOfAttachmentsEnabled = DEFAULT_NUMBER_OF_ATTACHMENTS_ENABLED;
            NumberOfAttachments = DEFAULT_NUMBER_OF_ATTACHMENTS;
            FileTypeEnabled = DEFAULT_FILE_TYPES_ENABLED;
            // The default arrays are per-instance readonly fields. Because ApplySettings shares
            // array references, editing FileTypes in place would also change the default array of
            // this instance.
            FileTypes = DEFAULT_FILE_TYPES;
            ExcludedFileTypeEnabled = DEFAULT_EXCLUDED_FILE_TYPES_ENABLED;
            ExcludedFileTypes = DEFAULT_EXCLUDED_FILE_TYPES;
            LinkExpirationEnabled = DEFAULT_LINK_EXPIRATION_ENABLED;
            LinkExpiration = DEFAULT_LINK_EXPIRATION;
            LinkExpirationUnit = DEFAULT_LINK_EXPIRATION_UNIT;
            ExpireLinkOnFirstVisit = DEFAULT_EXPIRE_LINK_ON_FIRST_VISIT;
            ServerUnavailableBehavior = DEFAULT_SERVER_UNAVAILABLE_BEHAVIOR;
            ManageEmbeddedAttachments = DEFAULT_MANAGE_EMBEDDED_ATTACHMENTS_ENABLED;
            PickupAuthentication = DEFAULT_PICKUP_AUTHENTICATION_ENABLED;
            IgnoreDigestValidation = DEFAULT_IGNORE_DIGEST_VALIDATION;
            EnforceRichTextConversion = DEFAULT_ENFORCE_RICH_TEXT_CONVERSION;
            ReplyLinkIncluded = DEFAULT_REPLY_LINK_INCLUDED;
            ReplyLinkEnabled = DEFAULT_REPLY_LINK_ENABLED;
            ReplyLinkEnforced = DEFAULT_REPLY_LINK_ENFORCED;
            AccountInvitesEnabled = DEFAULT_ACCOUNT_INVITES_ENABLED;
            DefaultLanguage = DEFAULT_LANGUAGE;
            LinksAttachmentPattern = DEFAULT_LINKS_ATTACHMENT_PATTERN;
            MaxMessageSize = DEFAULT_MAX_MESSAGE_SIZE;
            MaxMessageSizeEnabled = DEFAULT_MAX_MESSAGE_SIZE_ENABLED;
            MaxPackageSize = DEFAULT_MAX_PACKAGE_SIZE;
            MaxPackageSizeEnabled = DEFAULT_MAX_PACKAGE_SIZE_ENABLED;
            // The cache lives next to the add-in assembly, so its location follows wherever the
            // add-in is installed.
            PolicyPath = Path.Combine(Assembly.AssemblyPath, pPolicyFileName);
            _policyFileName = pPolicyFileName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySettings"/> class.
        /// </summary>
        /// <param name="pPolicySettings"> 
        /// The policy settings.
        /// </param>
        public PolicySettings(PolicySettings pPolicySettings)
        {
            // Version and the path are copied after ApplySettings because ApplySettings
            // deliberately leaves them alone.
            ApplySettings(pPolicySettings);
            PolicyPath = pPolicySettings.PolicyPath;
            Version = pPolicySettings.Version;
            _policyFileName = pPolicySettings._policyFileName;
        }

        /// <summary>
        /// Copies every rule from the given settings. Arrays are assigned by reference, not cloned,
        /// so both instances share the same FileTypes, ExcludedFileTypes, Languages and
        /// SampleInvitations arrays. PolicyPath, Version and the file name are never copied here.
        /// </summary>
        public void ApplySettings(PolicySettings pPolicySettings)
        {
            UsageRequired = pPolicySettings.UsageRequired;
            TotalFileSizeEnabled = pPolicySettings.TotalFileSizeEnabled;
            TotalFileSize = pPolicySettings.TotalFileSize;
            TotalFileSizeUnit = pPolicySettings.TotalFileSizeUnit;
            NumberOfAttachmentsEnabled = pPolicySettings.NumberOfAttachmentsEnabled;
            NumberOfAttachments = pPolicySettings.NumberOfAttachments;
            FileTypeEnabled = pPolicySettings.FileTypeEnabled;
            FileTypes = pPolicySettings.FileTypes;
            ExcludedFileTypeEnabled = pPolicySettings.ExcludedFileTypeEnabled;
            ExcludedFileTypes = pPolicySettings.ExcludedFileTypes;
            LinkExpirationEnabled = pPolicySettings.LinkExpirationEnabled;
            LinkExpiration = pPolicySettings.LinkExpiration;
            LinkExpirationUnit = pPolicySettings.LinkExpirationUnit;
            ExpireLinkOnFirstVisit = pPolicySettings.ExpireLinkOnFirstVisit;
            ServerUnavailableBehavior = pPolicySettings.ServerUnavailableBehavior;
            ManageEmbeddedAttachments = pPolicySettings.ManageEmbeddedAttachments;
            PickupAuthentication = pPolicySettings.PickupAuthentication;
            IgnoreDigestValidation = pPolicySettings.IgnoreDigestValidation;
            EnforceRichTextConversion = pPolicySettings.EnforceRichTextConversion;
            ReplyLinkIncluded = pPolicySettings.ReplyLinkIncluded;
            ReplyLinkEnabled = pPolicySettings.ReplyLinkEnabled;
            ReplyLinkEnforced = pPolicySettings.ReplyLinkEnforced;
            AccountInvitesEnabled = pPolicySettings.AccountInvitesEnabled;
            SampleInvitations = pPolicySettings.SampleInvitations;
            Languages = pPolicySettings.Languages;
            MaxMessageSize = pPolicySettings.MaxMessageSize;
            MaxMessageSizeEnabled = pPolicySettings.MaxMessageSizeEnabled;
            MaxPackageSize = pPolicySettings.MaxPackageSize;
            MaxPackageSizeEnabled = pPolicySettings.MaxPackageSizeEnabled;
            // An empty or missing DefaultLanguage or LinksAttachmentPattern from the server keeps
            // the current value, so these two fields never become empty once a default is set.
            // Every other field, including null arrays, is overwritten as received.
            if (!String.IsNullOrEmpty(pPolicySettings.DefaultLanguage))
                DefaultLanguage = pPolicySettings.DefaultLanguage;
            if (!String.IsNullOrEmpty(pPolicySettings.LinksAttachmentPattern))
                LinksAttachmentPattern = pPolicySettings.LinksAttachmentPattern;
        }

        public bool PolicyFileExists()
        {
            return File.Exists(PolicyPath);
        }

        public override bool Equals(object pObj)
        {
            return Equals(pObj as PolicySettings);
        }

        /// <summary>
        /// Equality is by content but the hash is by reference, so two equal instances may hash
        /// differently; these objects must not be used as keys in hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Sees if this settings has the same contents as a different settings
        /// </summary>
        /// <param name="pPolicySettings">
        /// the policy settings to compare to this
        /// </param>
        /// <returns>
        /// true if they are the same
        /// </returns>
        public bool Equals(PolicySettings pPolicySettings)
        {
            //Check if the policy data is the same
            if (ReferenceEquals(pPolicySettings, null)) return false;
            
            // Compares every rule except Version and PolicyPath, so two settings loaded from
            // different files can still be equal. The array fields are compared with the Matches
            // extension, which is also reached when an array is null.
            return
                //Check for the same reference
                ReferenceEquals(this, pPolicySettings) ||
                //Check types
                ((GetType() == pPolicySettings.GetType())
                 //Check enums
                 && ((UsageRequired == pPolicySettings.UsageRequired) &&
                     (TotalFileSizeEnabled == pPolicySettings.TotalFileSizeEnabled) &&
                     (TotalFileSize == pPolicySettings.TotalFileSize) &&
                     (TotalFileSizeUnit == pPolicySettings.TotalFileSizeUnit) &&
                     (NumberOfAttachmentsEnabled == pPolicySettings.NumberOfAttachmentsEnabled) &&
                     (NumberOfAttachments == pPolicySettings.NumberOfAttachments) &&
                     (FileTypeEnabled == pPolicySettings.FileTypeEnabled) &&
                     (ExcludedFileTypeEnabled == pPolicySettings.ExcludedFileTypeEnabled) &&
                     (LinkExpirationEnabled == pPolicySettings.LinkExpirationEnabled) &&
                     (LinkExpiration == pPolicySettings.LinkExpiration) &&
                     (LinkExpirationUnit == pPolicySettings.LinkExpirationUnit) &&
                     (ExpireLinkOnFirstVisit == pPolicySettings.ExpireLinkOnFirstVisit) &&
                     (ServerUnavailableBehavior == pPolicySettings.ServerUnavailableBehavior) &&
                     (ManageEmbeddedAttachments == pPolicySettings.ManageEmbeddedAttachments) &&
                     (PickupAuthentication == pPolicySettings.PickupAuthentication) &&
                     (IgnoreDigestValidation == pPolicySettings.IgnoreDigestValidation) &&
                     (EnforceRichTextConversion == pPolicySettings.EnforceRichTextConversion) &&
                     (ReplyLinkEnabled == pPolicySettings.ReplyLinkEnabled) &&
                     ReplyLinkEnforced == pPolicySettings.ReplyLinkEnforced &&
                     ReplyLinkIncluded == pPolicySettings.ReplyLinkIncluded &&
                     AccountInvitesEnabled == pPolicySettings.AccountInvitesEnabled &&
                     DefaultLanguage == pPolicySettings.DefaultLanguage && 
                     LinksAttachmentPattern == pPolicySettings.LinksAttachmentPattern &&
                     (MaxMessageSize == pPolicySettings.MaxMessageSize) && 
                     (MaxMessageSizeEnabled == pPolicySettings.MaxMessageSizeEnabled) &&
                     (MaxPackageSize == pPolicySettings.MaxPackageSize) && 
                     (MaxPackageSizeEnabled == pPolicySettings.MaxPackageSizeEnabled) &&
                     //Check arrays
                     //Sample invitations
                     (SampleInvitations.Matches(pPolicySettings.SampleInvitations)) &&
                     //File types and Excluded File Types
                     (FileTypes.Matches(pPolicySettings.FileTypes)) &&
                     (ExcludedFileTypes.Matches(pPolicySettings.ExcludedFileTypes)) &&
                     //Languages
                     (Languages.Matches(pPolicySettings.Languages))));
        }

        /// <summary>
        /// Rewrites each sample invitation in place through the given translator. A null
        /// SampleInvitations array is skipped, so a policy without invitations serializes and
        /// deserializes without error.
        /// </summary>
        private void TranslateSampleInvitations(PolicySettings pPolicySettings, SampleInvitation.Translator pTranslator)
        {
            if (pPolicySettings.SampleInvitations != null)
                foreach (var sampleInvitation in pPolicySettings.SampleInvitations)
                    sampleInvitation.TranslateMembers(pTranslator);
        }

        /// <summary>
        /// Serializes the policy.
        /// </summary>
        public void Serialize()
        {
            try
            {
                // FileMode.Create truncates any earlier cache, and FileShare.None keeps readers
                // out until the whole document is written, so a digest computed afterwards covers
                // the complete file.
                using (var fs = new FileStream(PolicyPath, FileMode.Create, FileAccess.ReadWrite,
                                               FileShare.None, SERIALIZATION_BUFFER_SIZE, false))
                {
                    var serializer = new XmlSerializer(typeof(PolicySettings));
                    // The writer is not disposed separately; the using block closes the underlying
                    // stream. Serializing without flushing the writer first relies on
                    // XmlSerializer finishing the document on the writer.
                    var writer = new XmlTextWriter(fs, System.Text.Encoding.Unicode);
                    //Obtain a copy of this instance to enable base64 encoding of sample invitation message bodies
                    PolicySettings policySettingsCopy = this.DeepCopy();
                    TranslateSampleInvitations(policySettingsCopy, Encoding.Base64Encode);
                    serializer.Serialize(writer, policySettingsCopy);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Serializing policy to file {0}", _policyFileName), e);
            }
        }

        /// <summary>
        /// Deserializes the policy.
        /// </summary>
        /// <returns>
        /// true if successful
        /// </returns>
        public bool Deserialize()
        {
            try
            {
                if (File.Exists(PolicyPath))
                {
                    using (var fs = new FileStream(PolicyPath, FileMode.Open, FileAccess.Read,
                                                   FileShare.Read, SERIALIZATION_BUFFER_SIZE, false))
                    {
                        var deserializer = new XmlSerializer(typeof(PolicySettings));
                        // The deserialized object comes from the parameterless constructor, so its
                        // PolicyPath and file name are empty; only Version and the applied
                        // settings are taken from it, keeping this instance's path.
                        var pPolicySettings = (PolicySettings) deserializer.Deserialize(fs);
                        // Undoes the base64 encoding done in Serialize; the two translators must
                        // stay a matching pair or cached invitation bodies will be garbled.
                        TranslateSampleInvitations(pPolicySettings, Encoding.Base64Decode);
                        Version = pPolicySettings.Version;
                        ApplySettings(pPolicySettings);
                    }
                    // True means a file was read and applied; a missing file or any read or parse
                    // error returns false and leaves the current settings untouched.
                    return true;
                }
                Logger.Log.Debug(String.Format("Couldn't deserialize policy, file {0} not present", _policyFileName));
            }
            catch (Exception e)
            {
                Logger.Log.Error(String.Format("Policy deserialization from file {0}", _policyFileName), e);
            }
            return false;
        }
    }
}
