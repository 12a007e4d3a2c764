/*
 * Builds the effective client policy by merging the user's local policy file with the server
 * policy. The constructor loads the file into Settings, keeps a saved copy, subscribes to the
 * server policy's load and change events, and asks the server policy for its cached copy. Each
 * event clears NO_POLICY on the shared add-in state and reruns the merge. If a policy form is
 * open, it then warns the user and closes the form. Per setting, the merge forces the server
 * value, keeps the stricter of the two values, or falls back to the saved user value. Serialize
 * writes the user's values back to the file and then merges again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using SharedAddin.Entity;
using SharedAddin.GUI;
using SharedAddin.Util;
using ClientPolicyResources = SharedAddin.Resources.Settings.ClientPolicy;

namespace SharedAddin.Settings
{
    public class ClientPolicy
    {
        #region Fields

        /// <summary>
        /// Volatile for the same double-checked Instance pattern AddinState uses.
        /// </summary>
        private static volatile ClientPolicy _instance;
        private static Object _padlock = new Object();
        
        /// <summary>
        /// Name of the local policy file that every PolicySettings built here loads, saves and
        /// checks for.
        /// </summary>
        private const string POLICY_FILE_NAME = "user.policy";
        private delegate void ClosePolicyFormDelegate(Form pPolicyForm);
        
        /// <summary>
        /// Lets ClosePolicyForm queue itself onto the form's own thread.
        /// </summary>
        private readonly ClosePolicyFormDelegate _closePolicyDelegate; 
        private readonly ServerPolicy _serverPolicy;
        private readonly AddinState _addinState;

        /// <summary>
        /// The user's own values as last read from the file. The merge refreshes it from disk and
        /// uses it as the fallback when the server does not impose a value.
        /// </summary>
        private PolicySettings _savedSettings;
        /// <summary>
        /// Set by the first merge and never reset.
        /// </summary>
        private bool _policyApplied;
        private Form _policyForm;

        #endregion

        #region Properties

        /// <summary>
        /// Replaced by a new object on every merge, so a caller holding an older reference keeps
        /// the older values.
        /// </summary>
        public PolicySettings Settings { get; private set; }
        public Boolean PolicyApplied
        {
            get
            {
                bool _tmp;
                // Locks the instance, the same lock the merge holds, so a read waits for a merge
                // in progress.
                lock (this)
                {
                    _tmp = this._policyApplied;
                }   
                return _tmp;
            }
        }
        
        /// <summary>
        /// Write-only. NotifyPolicyChanged reads it to find the form to warn and close.
        /// </summary>
        public Form PolicyForm { set { lock (this) { _policyForm = value; } } }
        public PolicySettings SavedSettings { 
            get { return _savedSettings; }
        }

        public static ClientPolicy Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ClientPolicy();
                        }
                    }
                }
                return _instance;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Settings and the saved copy are built, and the handlers attached, before GetCachedPolicy
        /// runs. Any PolicyLoaded it raises therefore finds them ready.
        /// </summary>
        public ClientPolicy()
        {
            _addinState = AddinState.Instance;

            _serverPolicy = ServerPolicy.Instance;
            Settings = new PolicySettings(POLICY_FILE_NAME);
            Settings.Deserialize();
            // The saved copy is built from the settings just read from the file, before any server
            // value is merged in.
            _savedSettings = new PolicySettings(Settings);
            
            _serverPolicy.PolicyLoaded += _serverPolicy_PolicyLoaded;
            _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;
            _serverPolicy.GetCachedPolicy();
            _closePolicyDelegate = ClosePolicyForm;
        }

        #endregion


        #region Method handlers

        private void _serverPolicy_PolicyLoaded(object sender, EventArgs e)
        {                       
            // Clearing NO_POLICY goes through the State setter, so StateChanged fires when the
            // flag was set.
            _addinState.State &= ~ADDIN_STATE.NO_POLICY;
            lock (this)
            {
                // SuperimposePolicies takes the same lock again; this is allowed because Monitor
                // locks are re-entrant on one thread.
                SuperimposePolicies();
            }
            // Called after the lock is released, because it may show a modal message box.
            NotifyPolicyChanged();
        }

        private void _serverPolicy_PolicyChanged(object sender, EventArgs e)
        {
            _addinState.State &= ~ADDIN_STATE.NO_POLICY;
            lock (this)
            {
                SuperimposePolicies(); 
            }
            NotifyPolicyChanged();
        }

        #endregion

        #region Private helper methods

        private void NotifyPolicyChanged()
        {
            Form _policyForm = null;
            bool _policyFormVisible = false;

            // Only the form reference and its visibility are read under the lock. The modal box is
            // shown outside it, so the dialog does not hold up policy reads and merges.
            lock (this)
            {
                _policyForm = this._policyForm;
                if (_policyForm != null)
                    _policyFormVisible = _policyForm.Visible;
            }
            
            if (_policyForm != null)
            {
                if (_policyFormVisible)
                {
                    // The notice is shown only for a visible form, owned by that form. The form is
                    // closed after the user dismisses it.
                    OutlookMessageBox.ShowModal(_policyForm, ClientPolicyResources.AdministratorChangedPolicyNotice,
                        ClientPolicyResources.AdministratorChangedPolicyCaption, 
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    ClosePolicyForm(_policyForm);
                }
            }
        }
        
        private void ClosePolicyForm(Form pPolicyForm)
        {
            // If we are still loading…
            if (pPolicyForm.InvokeRequired)
            {
                // Delay action until the form is ready
                pPolicyForm.BeginInvoke(_closePolicyDelegate, new[] { pPolicyForm });
            }
            // otherwise, if the form is already open…
            else
            {
                // Do the action immediately
                if (pPolicyForm.Visible)
                    pPolicyForm.Close();
            }
        }

        /// <summary>
        /// Snapshots the server settings under the server policy's lock, reloads the user's file,
        /// then applies each rule in turn to a fresh Settings.
        /// </summary>
        private void SuperimposePolicies()
        {
            PolicySettings _serverSettings;
            lock (_serverPolicy)
            {
                _serverSettings = new PolicySettings(_serverPolicy.Settings);
            }
            
            lock (this)
            {
                // Rereading the file each time picks up changes the user saved since the last
                // merge.
                _savedSettings.Deserialize();
                // Rebuilt from the file so each merge starts from the user's values, not from the
                // previous merged result.
                Settings = new PolicySettings(POLICY_FILE_NAME);
                Settings.Deserialize();

                SuperimposeUsageRequired(_serverSettings);

                // Size, count and file-type limits are merged only when the server requires use
                // based on policy. Otherwise they stay as read from the file.
                if (_serverSettings.UsageRequired == USAGE_REQUIRED.BASED_ON_POLICY)
                {
                    SuperimposeTotalFileSize(_serverSettings);
                    SuperimposeNumberOfAttachments(_serverSettings);
                    SuperimposeFileTypes(_serverSettings);
                }

                SuperimposeLinkExpiration(_serverSettings);
                SuperimposeServerUnavailableBehavior(_serverSettings);
                SuperimposeManageEmbeddedAttachments(_serverSettings);
                SuperimposePickupAuthentication(_serverSettings);
                SuperimposeIgnoreDigestValidation(_serverSettings);
                SuperimposeEnforceRichTextConversion(_serverSettings);
                SuperimposeReplyOptions(_serverSettings);
                
                _policyApplied = true;
            }
        }
        
        /// <summary>
        /// Without a local file, the server value is taken as is. AlWAYS is forced, and
        /// DONT_REQUIRE keeps the user's value. BASED_ON_POLICY keeps the user's value but raises
        /// DONT_REQUIRE to BASED_ON_POLICY. Example: saved DONT_REQUIRE with server BASED_ON_POLICY
        /// gives BASED_ON_POLICY; saved AlWAYS stays AlWAYS. Other server values leave the file
        /// value.
        /// </summary>
        private void SuperimposeUsageRequired(PolicySettings pServerSettings)
        {
            //We don't have a base, so inherit it      
            if (!Settings.PolicyFileExists())
            {
                Settings.UsageRequired = pServerSettings.UsageRequired;
                return;
            }
           
            switch (pServerSettings.UsageRequired)
            {
                case USAGE_REQUIRED.AlWAYS:
                    Settings.UsageRequired = USAGE_REQUIRED.AlWAYS;
                    break;
                
                case USAGE_REQUIRED.DONT_REQUIRE:
                    Settings.UsageRequired = _savedSettings.UsageRequired;
                    break;
                
                case USAGE_REQUIRED.BASED_ON_POLICY:
                    Settings.UsageRequired = _savedSettings.UsageRequired;
                    if (_savedSettings.UsageRequired == USAGE_REQUIRED.DONT_REQUIRE)
                    {
                        Settings.UsageRequired = USAGE_REQUIRED.BASED_ON_POLICY;
                    }
                    break;
                    
                default:                    
                    break;
            }
        }

        private void SuperimposeTotalFileSize(PolicySettings pServerSettings)
        {
            if (pServerSettings.TotalFileSizeEnabled)
            {
                Settings.TotalFileSizeEnabled = true;

                // Both limits are turned into bytes so that limits given in different units can be
                // compared.
                decimal _settingsPolSize = IOUtils.FileSizeInBytesFromFormatted(
                    $"{Settings.TotalFileSize} {Settings.TotalFileSizeUnit}", false);
                decimal _serverPolSize = IOUtils.FileSizeInBytesFromFormatted(
                    $"{pServerSettings.TotalFileSize} {pServerSettings.TotalFileSizeUnit}", false);

                // The smaller limit wins. Example: with the same unit, local 20 against server 10
                // becomes 10, while local 5 stays 5. Without a file, the server limit is always
                // taken.
                if (_settingsPolSize > _serverPolSize || !Settings.PolicyFileExists())
                {
                    Settings.TotalFileSize = pServerSettings.TotalFileSize;
                    Settings.TotalFileSizeUnit = pServerSettings.TotalFileSizeUnit;
                }
            }
            else
            {
                // When the server does not enforce a size limit, the user's saved values are used.
                Settings.TotalFileSizeEnabled = _savedSettings.TotalFileSizeEnabled;
                Settings.TotalFileSize = _savedSettings.TotalFileSize;
                Settings.TotalFileSizeUnit = _savedSettings.TotalFileSizeUnit;
            }
        }

        private void SuperimposeNumberOfAttachments(PolicySettings pServerSettings)
        {
            if (pServerSettings.NumberOfAttachmentsEnabled)
            {
                Settings.NumberOfAttachmentsEnabled = true;
                // Same rule as the size limit. Example: local 20 attachments against server 10
                // becomes 10; local 5 stays 5.
                if (Settings.NumberOfAttachments > pServerSettings.NumberOfAttachments || !Settings.PolicyFileExists())
                {
                    Settings.NumberOfAttachments = pServerSettings.NumberOfAttachments;
                }
            }
            else
            {
                Settings.NumberOfAttachmentsEnabled = _savedSettings.NumberOfAttachmentsEnabled;
                Settings.NumberOfAttachments = _savedSettings.NumberOfAttachments;
            }   
        }

        /// <summary>
        /// With server file types on, the result is the union of the server list and the saved
        /// list. Server entries come first, exact duplicates are dropped by case-sensitive
        /// comparison, and null lists are skipped. If both lists are null, the result is an empty
        /// array.
        /// </summary>
        private void SuperimposeFileTypes(PolicySettings pServerSettings)
        {
            if (pServerSettings.FileTypeEnabled)
            {
                Settings.FileTypeEnabled = true;
                var _fileTypes = new List<string>();

                if (pServerSettings.FileTypes != null)
                {
                    foreach (var _fileType in pServerSettings.FileTypes)
                    {
                        if (!_fileTypes.Contains(_fileType)) 
                            _fileTypes.Add(_fileType);
                    }
                }

                if (_savedSettings.FileTypes != null)
                {
                    foreach (String _fileType in _savedSettings.FileTypes)
                    {
                        if (!_fileTypes.Contains(_fileType)) 
                            _fileTypes.Add(_fileType);
                    }    
                }

                Settings.FileTypes = _fileTypes.ToArray();
            }
            else
            {
                Settings.FileTypeEnabled = _savedSettings.FileTypeEnabled;
                Settings.FileTypes = _savedSettings.FileTypes;
            }
        }

        private void SuperimposeLinkExpiration(PolicySettings pServerSettings)
        {
            if (pServerSettings.LinkExpirationEnabled)
            {
                Settings.LinkExpirationEnabled = true;
                
                // The span is the local expiry minus the server expiry, so a positive result means
                // the local link lives longer and the server value replaces it. Example: server 1
                // week, local 10 days gives +3 days, so 1 week is kept. An equal span of 0 keeps
                // the local value.
                if (GetLinkExpirationTimeSpan(pServerSettings.LinkExpiration, pServerSettings.LinkExpirationUnit, 
                        Settings.LinkExpiration, Settings.LinkExpirationUnit).Ticks > 0 || !Settings.PolicyFileExists())
                {
                    Settings.LinkExpiration = pServerSettings.LinkExpiration;
                    Settings.LinkExpirationUnit = pServerSettings.LinkExpirationUnit;
                }
            }
            else
            {
                // When the server does not enforce expiry, the enabled flag, amount and unit all
                // come from the saved user values.
                Settings.LinkExpirationEnabled = _savedSettings.LinkExpirationEnabled;
                Settings.LinkExpiration = _savedSettings.LinkExpiration;
                Settings.LinkExpirationUnit = _savedSettings.LinkExpirationUnit;
            }
        }

        private void SuperimposeReplyOptions(PolicySettings pServerSettings)
        {
            // The enabled and enforced flags always come from the server, so the user can never
            // change them. Only ReplyLinkIncluded is merged below.
            Settings.ReplyLinkEnabled = pServerSettings.ReplyLinkEnabled;
            Settings.ReplyLinkEnforced = pServerSettings.ReplyLinkEnforced;

            //enabled and enforced
            if (pServerSettings.ReplyLinkEnabled && pServerSettings.ReplyLinkEnforced)
            {
                //force
                Settings.ReplyLinkIncluded = pServerSettings.ReplyLinkIncluded;
            }

            //enabled, not enforced
            if (pServerSettings.ReplyLinkEnabled && !pServerSettings.ReplyLinkEnforced)
            {
                //use the saved setting if it is not the default, unless the saved settings did not exist
                if (Settings.PolicyFileExists() && _savedSettings.ReplyLinkIncluded != REPLY_LINK_INCLUDED.DONT_INCLUDE)
                {
                    Settings.ReplyLinkIncluded = _savedSettings.ReplyLinkIncluded;
                }
                else //saved settings did not exist, so use the server settings
                {
                    Settings.ReplyLinkIncluded = pServerSettings.ReplyLinkIncluded;
                }
            }

            //not enabled. we don't mess with the enforcement and allow
            if (!pServerSettings.ReplyLinkEnabled) 
            {
                Settings.ReplyLinkIncluded = REPLY_LINK_INCLUDED.DONT_INCLUDE;
            }
        }
        
        /// <summary>
        /// PROMPT leaves the choice to the user through the saved value. QUEUE and SEND are forced.
        /// Any other server value keeps what the file held.
        /// </summary>
        private void SuperimposeServerUnavailableBehavior(PolicySettings pServerSettings) 
        {
            switch (pServerSettings.ServerUnavailableBehavior) 
            {
                case SERVER_UNAVAILABLE.PROMPT:
                    Settings.ServerUnavailableBehavior = _savedSettings.ServerUnavailableBehavior;
                    break;
                case SERVER_UNAVAILABLE.QUEUE:
                    Settings.ServerUnavailableBehavior = SERVER_UNAVAILABLE.QUEUE;
                    break;
                case SERVER_UNAVAILABLE.SEND:
                    Settings.ServerUnavailableBehavior = SERVER_UNAVAILABLE.SEND;
                    break;
                default:
                    break;
            }
        }

        private void SuperimposeManageEmbeddedAttachments(PolicySettings pServerSettings)
        {
            // A server value of true forces the setting on; false defers to the user's saved
            // choice. Pickup authentication below follows the same rule.
            if (pServerSettings.ManageEmbeddedAttachments)
            {
                Settings.ManageEmbeddedAttachments = true;
            }
            else
            {
                Settings.ManageEmbeddedAttachments = _savedSettings.ManageEmbeddedAttachments;
            }
        }
        
        private void SuperimposePickupAuthentication(PolicySettings pServerSettings)
        {
            if (pServerSettings.PickupAuthentication)
            {
                Settings.PickupAuthentication = true;
            }
            else
            {
                Settings.PickupAuthentication = _savedSettings.PickupAuthentication;    
            }
        }

        private void SuperimposeIgnoreDigestValidation(PolicySettings pServerSettings)
        {
            // Always taken from the server; the user has no override.
            Settings.IgnoreDigestValidation = pServerSettings.IgnoreDigestValidation;
        }
        
        private void SuperimposeEnforceRichTextConversion(PolicySettings pServerSettings)
        {
            Settings.EnforceRichTextConversion = pServerSettings.EnforceRichTextConversion;
        }
        
        #endregion
        
        #region Static methods

        /// <summary>
        /// Adds the amount in the given unit to pDateTimeNow. Weeks count as 7 days, and months and
        /// years use calendar arithmetic, so their length depends on pDateTimeNow. An unlisted unit
        /// returns pDateTimeNow unchanged.
        /// </summary>
        private static DateTime CalculateLinkExpirationDate(int pExpireNum, LINK_EXPIRATION_UNIT pExpireUnit, DateTime pDateTimeNow)
        {
            var _linkExpiration = pDateTimeNow;

            switch (pExpireUnit)
            {
                case LINK_EXPIRATION_UNIT.MINUTES:
                    _linkExpiration = pDateTimeNow.AddMinutes(pExpireNum);
                    break;
                case LINK_EXPIRATION_UNIT.HOURS:
                    _linkExpiration = pDateTimeNow.AddHours(pExpireNum);
                    break;
                case LINK_EXPIRATION_UNIT.DAYS:
                    _linkExpiration = pDateTimeNow.AddDays(pExpireNum);
                    break;
                case LINK_EXPIRATION_UNIT.WEEKS:
                    _linkExpiration = pDateTimeNow.AddDays(pExpireNum*7);
                    break;
                case LINK_EXPIRATION_UNIT.MONTHS:
                    _linkExpiration = pDateTimeNow.AddMonths(pExpireNum);
                    break;
                case LINK_EXPIRATION_UNIT.YEARS:
                    _linkExpiration = pDateTimeNow.AddYears(pExpireNum);
                    break;
            }

            return _linkExpiration;
        }
	    
        /// <summary>
        /// Matches ignoring case. A null array never matches.
        /// </summary>
        private bool StringInArray(String pString, String[] pArray)
        {
            if (pArray != null)
            {
                foreach(var val in pArray)
                {
                    if (String.Compare(val, pString, true) == 0) return true;
                }
            }
    
            return false;
        }
        
        /// <summary>
        /// Picks the file types to write back to the file. The list is returned unchanged when
        /// there is none, when usage is not BASED_ON_POLICY, or when server file types are off.
        /// Otherwise it drops entries that come only from the server. Example: server [exe], saved
        /// [bat], Settings [exe, bat] gives [bat]; if saved also held exe, exe would be kept.
        /// </summary>
        private String[] GetClientFileTypes(PolicySettings pServerSettings)
        {
            var _res = new List<String>();
    
            if (Settings.FileTypes == null || pServerSettings.UsageRequired != USAGE_REQUIRED.BASED_ON_POLICY || 
                (!pServerSettings.FileTypeEnabled))
            {
                return Settings.FileTypes;
            }

            foreach (var type in Settings.FileTypes)
            {
                if (!StringInArray(type, pServerSettings.FileTypes) || StringInArray(type, SavedSettings.FileTypes))
                    _res.Add(type);
            }
            
            return _res.ToArray();

        }
        
        /// <summary>
        /// Wherever the server imposes a value, the merged value in the copy is replaced with the
        /// user's saved value. Writing the file therefore never stores a server-forced choice as
        /// the user's own.
        /// </summary>
        private void PreparePolicySettingsForSerialization(PolicySettings pServerSettings, PolicySettings pTmpSettings)
        {

            // Usage Policy
            PrepareUsagePolicySettingsForSerialization(pServerSettings, pTmpSettings);

            // Manage Attachments
            if (pServerSettings.ManageEmbeddedAttachments)
            {
                pTmpSettings.ManageEmbeddedAttachments = SavedSettings.ManageEmbeddedAttachments;    
            }
            
            // Package Authentication
            if (pServerSettings.PickupAuthentication)
            {
                pTmpSettings.PickupAuthentication = SavedSettings.PickupAuthentication;
            }
            
            // Link Expiration
            if (pServerSettings.LinkExpirationEnabled) 
            {  
                pTmpSettings.LinkExpirationEnabled = SavedSettings.LinkExpirationEnabled;
            }
            
            // Reply Link
            if (pServerSettings.ReplyLinkEnforced)
            {
                pTmpSettings.ReplyLinkIncluded = SavedSettings.ReplyLinkIncluded;
            }            

            // Server unavailable
            if (pServerSettings.ServerUnavailableBehavior != SERVER_UNAVAILABLE.PROMPT)
            {
                pTmpSettings.ServerUnavailableBehavior = SavedSettings.ServerUnavailableBehavior;
            }
        }
        
        private void PrepareUsagePolicySettingsForSerialization(PolicySettings pServerSettings, PolicySettings pTmpSettings)
        {
            //client only adds its own file types
            pTmpSettings.FileTypes = GetClientFileTypes(pServerSettings);

            // Only DONT_REQUIRE restores the saved usage value; every other server value lets the
            // merged value be written.
            switch (pServerSettings.UsageRequired)
            {
                case USAGE_REQUIRED.DONT_REQUIRE:
                    pTmpSettings.UsageRequired = SavedSettings.UsageRequired;
                    break;
            }  
            
            if (pServerSettings.UsageRequired == USAGE_REQUIRED.BASED_ON_POLICY)
            {
                if(pServerSettings.TotalFileSizeEnabled)
                {
                    pTmpSettings.TotalFileSizeEnabled = SavedSettings.TotalFileSizeEnabled;                    
                }
                    
                if(pServerSettings.NumberOfAttachmentsEnabled)
                {
                    pTmpSettings.NumberOfAttachmentsEnabled = SavedSettings.NumberOfAttachmentsEnabled;
                }

                if(pServerSettings.FileTypeEnabled)
                {
                    pTmpSettings.FileTypeEnabled = SavedSettings.FileTypeEnabled;
                }
            }
        }
        
        #endregion
		
        #region Methods

        /// <summary>
        /// Returns B's expiry minus A's expiry, both measured from the same moment, so the result
        /// is positive when B lasts longer. Example: A = 2 days, B = 1 week gives +5 days. With
        /// months or years, the result varies with the current date.
        /// </summary>
        public static TimeSpan GetLinkExpirationTimeSpan(int pExpireNumA, LINK_EXPIRATION_UNIT pExpireUnitA, int pExpireNumB, LINK_EXPIRATION_UNIT pExpireUnitB)
        {
            var _now = DateTime.Now;
            var _expireA = CalculateLinkExpirationDate(pExpireNumA, pExpireUnitA, _now);
            var _expireB = CalculateLinkExpirationDate(pExpireNumB, pExpireUnitB, _now);
            var _diff = _expireB.Subtract(_expireA);

            return _diff;
        }
        
        public void Serialize()
        {
            PolicySettings _serverSettings;
            // Works on a new object built from Settings, so the values prepared for the file do
            // not show up in Settings itself.
            PolicySettings _tmpSettings = new PolicySettings(Settings);
            lock (_serverPolicy)
            {
                _serverSettings = new PolicySettings(this._serverPolicy.Settings);    
            }
            
            PreparePolicySettingsForSerialization(_serverSettings, _tmpSettings);

            _tmpSettings.Serialize();
            // Rerunning the merge rebuilds Settings from the file just written plus the server
            // policy.
            SuperimposePolicies();
        }        

        #endregion
    }
}
