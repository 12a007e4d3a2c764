/*
 * Lets the user edit per-email send options and keeps them in one static map, keyed by a GUID that
 * is stored as a property on the Outlook mail item. The static constructor loads the map from an
 * XML file in the assembly's directory, and Serialize writes it back. On Load, the form fills its
 * controls from the email's map entry, or from client policy and add-in settings when there is
 * none, and server policy then locks some checkboxes. OK runs the Validating handlers and
 * ValidatedForm, then stores a fresh PackageSettings under the email's GUID.
 * PurgeStaleSendOptionsRecords refreshes entries that belong to drafts and drops entries older
 * than ten days, but only when every outbox is empty.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Settings;
using SharedAddin.Util;
using Encryption = SharedAddin.Util.Encryption;
using Encoding = System.Text.Encoding;

#endregion

namespace SharedAddin.GUI.Forms
{
    /// <summary>
    ///   Provides the GUI to configure various send options that are custom per email
    /// </summary>
    // ReSharper disable InconsistentNaming
    internal class SendOptions : Form
    {
        /// <summary>
        /// Name of the XML store; the static constructor joins it to Assembly.AssemblyPath to build
        /// _serializationPath.
        /// </summary>
        private const string SERIALIZATION_FILE_NAME = "send.options";
        private const string SERIALIZATION_VERSION = "1.0";
        /// <summary>
        /// IsStaleRecord uses a strict greater-than against this value. An entry updated 10.5 days
        /// ago is stale, and one updated exactly 10 days ago is kept.
        /// </summary>
        private const int SEND_OPTIONS_LIFETIME_IN_DAYS = 10;

        /// <summary>
        /// Buffer size passed to the FileStream constructors in both Serialize and Deserialize.
        /// </summary>
        private const int SERIALIZATION_BUFFER_SIZE = 1024;
        private static readonly string _serializationPath;
        /// <summary>
        /// Shared by every form instance and every static helper, and also used as the lock object.
        /// Each read and write of the map in this class happens inside lock(SettingsMap).
        /// </summary>
        private static SerializableDictionary<string, PackageSettings> SettingsMap;
        /// <summary>
        /// The three policy and settings singletons are captured in the constructor, and each read
        /// of them is done while holding a lock on the instance.
        /// </summary>
        private readonly AddinSettings _addinSettings;
        private readonly ClientPolicy _clientPolicy;
        private readonly ServerPolicy _serverPolicy;
        /// <summary>
        /// No control shows this value. It is loaded from a stored entry and copied into the next
        /// PackageSettings so that saving keeps it; it stays false when no entry was loaded.
        /// </summary>
        private bool _accountInvitation;
        /// <summary>
        /// Owns errorProvider and toolTipRequirePassword; Dispose releases it.
        /// </summary>
        private Container components;

        // ReSharper disable InconsistentNaming
        private CheckBox chbManageEmbeddedAttachments;
        private CheckBox chbReceiveDownloadNotification;
        private CheckBox chbLinkExpiration;
        private CheckBox chbRequirePasswordForDownload;
        private TextBox tbPassword;
        private ComboBox cmbLinkExpiration;
        private Label lblPassword;
        private Button btnCancel;
        private Button btnOK;
        private TextBox tbPasswordConfirm;
        private Label lbPasswordConfirm;
        private NumericUpDown spLinkExpiration;
        private ErrorProvider errorProvider;
        private CheckBox chbSendPickupPageLinkOnly;
        private ToolTip toolTipRequirePassword;
        private GroupBox gbGeneralSendOptions;
        private GroupBox gbLanguageSendOptions;
        private Label lblLanguage;
        private GroupBox gbPasswordProtection;
        private CustomControls.LanguageComboBox cmbLanguage;
        private Panel pnlTop;
        private CheckBox chbPickupAuthentication;
        private Panel pnlBottom;
        private CheckBox chbExpireLinkOnFirstVisit;
        // ReSharper restore InconsistentNaming
        private REPLY_LINK_INCLUDED _replyLinkIncluded;
        /// <summary>
        /// The Outlook item being edited. Load and OK each wrap it in a new Email to reach the GUID
        /// property.
        /// </summary>
        private MailItem _mailItem;

        /// <summary>
        /// Runs once before the class is first used. The path must be set before Deserialize reads
        /// it. The empty map is created first so that a missing or unreadable file still leaves a
        /// usable map and a lock object.
        /// </summary>
        static SendOptions()
        {
            _serializationPath = Path.Combine(Assembly.AssemblyPath, SERIALIZATION_FILE_NAME);
            SettingsMap = new SerializableDictionary<string, PackageSettings>();
            Deserialize();
        }

        /// <summary>
        /// InitializeComponent must run first because it creates cmbLanguage. The three singletons
        /// must be assigned before LoadLanguages, which locks on _serverPolicy and _addinSettings.
        /// </summary>
        public SendOptions(MailItem pMailItem)
        {
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());

            _mailItem = pMailItem;
            _addinSettings = AddinSettings.Instance;
            _clientPolicy = ClientPolicy.Instance;
            _serverPolicy = ServerPolicy.Instance;
            LoadLanguages();
            ConfigureToolTips();
        }

        /// <summary>
        ///   Updates the map of package settings for a given email.  If this is a new package settings for email, then a unique
        ///   GUID is created
        /// </summary>
        /// <param name="pEmail"> Email record of package </param>
        /// <param name="pPackageSettings"> Package settings to update/create </param>
        public static void UpdatePackageSettingsForEmail(Email pEmail, PackageSettings pPackageSettings)
        {
            // Reuses the GUID already tagged on the email, or creates a tag and saves the email,
            // then inserts or replaces the entry. Calling this twice for one email updates a
            // single entry rather than adding a second one.
            string guid = string.Empty;

            if(pEmail.Properties.HasProperty(Entity.Properties.SendOptionsGuidTag))
            {
                guid = GetSendOptionsGuidFromEmail(pEmail);
            }
            else
            {
                guid = CreateSendOptionsGuidForEmail(pEmail);
            }

            UpdatePackageSettings(guid, pPackageSettings);
        }

        /// <summary>
        ///   Gets the package settings for a given email
        /// </summary>
        /// <param name="pEmail"> Email record associated with package settings </param>
        /// <returns> Package settings associated with email </returns>
        public static PackageSettings GetPackageSettingsForEmail(Email pEmail)
        {
            // Returns null when the email has no tag. It also returns null when the email is
            // tagged but the map has no entry for that GUID, for example after a purge or when the
            // file was not loaded.
            if(pEmail.Properties.HasProperty(Entity.Properties.SendOptionsGuidTag))
            {
                string guid = GetSendOptionsGuidFromEmail(pEmail);
                return GetPackageSettings(guid);
            }

            return null;
        }

        /// <summary>
        ///   Removes package settings associated with email
        /// </summary>
        /// <param name="pEmail"> Email record to remove package settings for </param>
        public static void RemovePackageSettingsForEmail(Email pEmail)
        {
            // Does nothing for an untagged email. Otherwise it removes the tag from the email's
            // properties and then removes the map entry.
            if(pEmail.Properties.HasProperty(Entity.Properties.SendOptionsGuidTag))
            {
                string guid = GetSendOptionsGuidFromEmail(pEmail);
                pEmail.Properties.RemoveProperty(Entity.Properties.SendOptionsGuidTag);
                RemovePackageSettings(guid);
            }
        }

        /// <summary>
        ///   Obtains the package settings for a given guid
        /// </summary>
        /// <param name="pGuid"> GUID associated with package settings </param>
        /// <returns></returns>
        private static PackageSettings GetPackageSettings(string pGuid)
        {
            PackageSettings packageSettings = null;

            lock(SettingsMap)
            {
                // A GUID that is not in the map leaves packageSettings null, and null is returned.
                if(SettingsMap.ContainsKey(pGuid))
                {
                    SettingsMap.TryGetValue(pGuid, out packageSettings);
                }
            }
            return packageSettings;
        }

        /// <summary>
        ///   Updates the package settings for a given guid
        /// </summary>
        /// <param name="pGuid"> GUID of package settings to update </param>
        /// <param name="pPackageSettings"> Package settings to update </param>
        private static void UpdatePackageSettings(string pGuid, PackageSettings pPackageSettings)
        {
            lock(SettingsMap)
            {
                // Inserts or replaces. The ContainsKey branch keeps Add from throwing when the key
                // already exists.
                if(SettingsMap.ContainsKey(pGuid))
                {
                    SettingsMap[pGuid] = pPackageSettings;
                }
                else
                {
                    SettingsMap.Add(pGuid, pPackageSettings);
                }
            }
        }

        /// <summary>
        ///   Removes package settings associated with a given guid
        /// </summary>
        /// <param name="pGuid"> Guid of package settings to remove</param>
        private static void RemovePackageSettings(string pGuid)
        {
            lock(SettingsMap)
            {
                // Removing a GUID that is not present is a no-op.
                if(SettingsMap.ContainsKey(pGuid))
                {
                    SettingsMap.Remove(pGuid);
                }
            }
        }

        /// <summary>
        ///   Gets the send options guid tag from an email
        /// </summary>
        /// <param name="pEmail"> Email record to extract send options guid from </param>
        /// <returns> String corresponding to the send options guid found, or empty string if no guid found </returns>
        private static string GetSendOptionsGuidFromEmail(Email pEmail)
        {
            string guid = string.Empty;

            // Returns the empty string when the email has no tag, so callers check HasProperty
            // first.
            if(pEmail.Properties.HasProperty(Entity.Properties.SendOptionsGuidTag))
            {
                guid = pEmail.Properties.GetPropertyValue(Entity.Properties.SendOptionsGuidTag);
            }

            return guid;
        }

        /// <summary>
        ///   Creates a send options guid tag for an email
        /// </summary>
        /// <param name="pEmail"> Email record to create send options guid tag for </param>
        /// <returns> String corresponding to the send options created</returns>
        private static string CreateSendOptionsGuidForEmail(Email pEmail)
        {
            // The "N" format gives 32 hex digits with no hyphens. Save writes the new property to
            // the item, so GetSendOptionsGuidsFromDraftItems can find the GUID later.
            string guid = Guid.NewGuid().ToString("N");
            pEmail.Properties.CreateProperty(Entity.Properties.SendOptionsGuidTag, guid);
            pEmail.Save();

            return guid;
        }

        private void SendOptions_Load(object sender, EventArgs e)
        {
            // Clears error icons on the fields that validation may mark before the values are
            // loaded.
            errorProvider.SetError(tbPassword, string.Empty);
            errorProvider.SetError(tbPasswordConfirm, string.Empty);
            errorProvider.SetError(cmbLinkExpiration, string.Empty);

            // A stored entry wins. The policy and settings defaults are applied only when the
            // email has no entry. The fallback leaves the password fields as they are and keeps
            // the language chosen in LoadLanguages.
            if(!LoadSettingsFromMap())
            {
                lock(_clientPolicy)
                {
                    chbManageEmbeddedAttachments.Checked = _clientPolicy.Settings.ManageEmbeddedAttachments;

                    chbPickupAuthentication.Checked = _clientPolicy.Settings.PickupAuthentication;

                    chbLinkExpiration.Checked = _clientPolicy.Settings.LinkExpirationEnabled;
                    spLinkExpiration.Value = _clientPolicy.Settings.LinkExpiration;
                    // The combo's item index is cast to and from LINK_EXPIRATION_UNIT here and in
                    // ProvisionPackageSettings and ValidateLinkExpiration, so the item order must
                    // match the enum order.
                    cmbLinkExpiration.SelectedIndex = (int)_clientPolicy.Settings.LinkExpirationUnit;
                    chbExpireLinkOnFirstVisit.Checked = false;
                    _replyLinkIncluded = _clientPolicy.Settings.ReplyLinkIncluded;
                }

                lock(_addinSettings)
                {
                    chbReceiveDownloadNotification.Checked = _addinSettings.ReceiveDownloadNotifications;
                    chbSendPickupPageLinkOnly.Checked = _addinSettings.SendPickupPageLinkOnly;
                }
            }

            lock(_addinSettings)
            {
                // Runs on both paths. The language group is hidden whenever the add-in detects the
                // language automatically.
                gbLanguageSendOptions.Visible = !_addinSettings.AutoDetectLanguage;
            }

            lock(_serverPolicy)
            {
                // A true server flag disables the checkbox. This runs after the values are set, so
                // it applies to stored and default values alike.
                chbManageEmbeddedAttachments.Enabled = !_serverPolicy.Settings.ManageEmbeddedAttachments;
                chbPickupAuthentication.Enabled = !_serverPolicy.Settings.PickupAuthentication;
                chbLinkExpiration.Enabled = !_serverPolicy.Settings.LinkExpirationEnabled;
            }
        }

        private bool LoadSettingsFromMap()
        {
            bool settingsLoaded;
            // The lookup takes its own lock inside GetPackageSettings; only the copy into the
            // controls runs under this lock.
            var email = new Email(_mailItem);
            PackageSettings packageSettings = GetPackageSettingsForEmail(email);

            lock(SettingsMap)
            {
                settingsLoaded = LoadSettingsFromMapHelper(packageSettings);
            }

            return settingsLoaded;
        }

        private bool LoadSettingsFromMapHelper(PackageSettings pPackageSettings)
        {
            // A null entry returns false, which makes SendOptions_Load apply the defaults.
            if(pPackageSettings != null)
            {
                chbManageEmbeddedAttachments.Checked = pPackageSettings.ManageEmbeddedAttachments;

                chbPickupAuthentication.Checked = pPackageSettings.PickupAuthentication;

                chbReceiveDownloadNotification.Checked = pPackageSettings.ReceiveDownloadNotifications;

                chbSendPickupPageLinkOnly.Checked = pPackageSettings.SendPickupPageLinkOnly;

                chbRequirePasswordForDownload.Checked = pPackageSettings.RequirePasswordForDownload;
                chbLinkExpiration.Checked = pPackageSettings.LinkExpirationEnabled;
                spLinkExpiration.Value = pPackageSettings.LinkExpiration;
                cmbLinkExpiration.SelectedIndex = (int)pPackageSettings.LinkExpirationUnit;
                chbExpireLinkOnFirstVisit.Checked = pPackageSettings.ExpireLinkOnFirstVisit;
                _replyLinkIncluded = pPackageSettings.ReplyLinkIncluded;
                _accountInvitation = pPackageSettings.AccountInvitation;
                cmbLanguage.SetSelectedLanguage(pPackageSettings.Language);

                // The stored password was passed through Encryption.Protect when it was saved. The
                // unprotected text goes into both boxes, so the mismatch check passes when the
                // user does not change it.
                string password = Encryption.Unprotect(pPackageSettings.PasswordForDownload);
                tbPassword.Text = password;
                tbPasswordConfirm.Text = password;

                return true;
            }

            return false;
        }

        private PackageSettings ProvisionPackageSettings()
        {
            // Takes a snapshot of every control, stamped with DateTime.Now, which is the time
            // IsStaleRecord measures from. The password is protected and stored even when the
            // checkbox is off. LinkExpiration truncates the decimal with an int cast, but
            // ValidateLinkExpiration has already rounded it.
            return new PackageSettings
                   {
                       SettingsUpdated = DateTime.Now,
                       ManageEmbeddedAttachments = chbManageEmbeddedAttachments.Checked,
                       PickupAuthentication = chbPickupAuthentication.Checked,
                       ReceiveDownloadNotifications = chbReceiveDownloadNotification.Checked,
                       SendPickupPageLinkOnly = chbSendPickupPageLinkOnly.Checked,
                       RequirePasswordForDownload = chbRequirePasswordForDownload.Checked,
                       PasswordForDownload = Encryption.Protect(tbPassword.Text),
                       LinkExpirationEnabled = chbLinkExpiration.Checked,
                       LinkExpiration = (int)spLinkExpiration.Value,
                       LinkExpirationUnit = (LINK_EXPIRATION_UNIT)cmbLinkExpiration.SelectedIndex,
                       ExpireLinkOnFirstVisit = chbExpireLinkOnFirstVisit.Checked,
                       ReplyLinkIncluded = _replyLinkIncluded,
                       AccountInvitation = _accountInvitation,
                       Language = cmbLanguage.SelectedValue()
                   };
        }

        private void ConfigureToolTips()
        {
            toolTipRequirePassword.ToolTipTitle = SharedAddin.Resources.GUI.Forms.SendOptions.ToolTipTitleRequirePassword;
            toolTipRequirePassword.ToolTipIcon = ToolTipIcon.Info;
            // Zero delays make the tooltip appear at once. The MouseEnter and MouseLeave handlers
            // below show and hide it by hand.
            toolTipRequirePassword.InitialDelay = 0;
            toolTipRequirePassword.ReshowDelay = 0;
            chbRequirePasswordForDownload.MouseEnter += new EventHandler(chbRequirePasswordForDownload_MouseEnter);
            chbRequirePasswordForDownload.MouseLeave += new EventHandler(chbRequirePasswordForDownload_MouseLeave);
        }

        private void LoadLanguages()
        {
            // Replaces the combo items with the server's language list and selects the add-in's
            // default language. SendOptions_Load may later select a stored language instead.
            lock(_serverPolicy)
            {
                cmbLanguage.Items.Clear();
                cmbLanguage.AddLanguages(_serverPolicy.Settings.Languages);
            }

            lock(_addinSettings)
            {
                cmbLanguage.SetSelectedLanguage(_addinSettings.Language);
            }
        }

        private void chbRequirePasswordForDownload_MouseEnter(object sender, EventArgs e)
        {
            // Shows the tooltip for 10000 ms, or until the MouseLeave handler hides it.
            toolTipRequirePassword.Show(SharedAddin.Resources.GUI.Forms.SendOptions.ToolTipTextRequirePassword,
                                        chbRequirePasswordForDownload, 10000);
        }

        private void chbRequirePasswordForDownload_MouseLeave(object sender, EventArgs e)
        {
            toolTipRequirePassword.Hide(chbRequirePasswordForDownload);
        }

        private void btnOK_Click(object pSender, EventArgs pEventArgs)
        {
            // An invalid form stays open with its error icons. Only a valid form writes to the map
            // and closes. Because AcceptButton is btnOK, pressing Enter follows the same path.
            if(ValidatedForm())
            {
                var email = new Email(_mailItem);
                PackageSettings packageSettings = ProvisionPackageSettings();
                UpdatePackageSettingsForEmail(email, packageSettings);
                Close();
            }
        }

        private void chbRequirePasswordForDownload_CheckedChanged(object pSender, EventArgs pEventArgs)
        {
            // The password boxes are usable only while a password is required. Unchecking clears
            // their errors, because the Validating handlers skip them in that state.
            tbPassword.Enabled = chbRequirePasswordForDownload.Checked;
            tbPasswordConfirm.Enabled = chbRequirePasswordForDownload.Checked;

            if(!chbRequirePasswordForDownload.Checked)
            {
                errorProvider.SetError(tbPassword, string.Empty);
                errorProvider.SetError(tbPasswordConfirm, string.Empty);
            }
        }

        /// <summary>
        ///   Handler for EnabledChanged event of the cmbLanguage combobox
        /// </summary>
        /// <param name="sender"> This </param>
        /// <param name="e"> Empty event args </param>
        private void cmbLanguage_EnabledChanged(object sender, EventArgs e)
        {
            // If we are disabling this combo box, we must clear its selected value
            if(!cmbLanguage.Enabled)
            {
                cmbLanguage.SelectedItem = null;
            }
        }

        private void btnCancel_Click(object pSender, EventArgs pEventArgs)
        {
            // Closes without touching the map, so any stored entry stays as it was.
            Close();
        }

        private void spLinkExpiration_Leave(object sender, EventArgs e)
        {
            // Writing Value back into Text replaces whatever the user typed with the control's own
            // formatting of the value.
            if(sender is NumericUpDown)
            {
                //Round the value in the textbox by forcing control to lose focus
                ((Control)sender).Text = ((NumericUpDown)sender).Value.ToString();
            }
        }

        private void spLinkExpiration_ValueChanged(object sender, EventArgs e)
        {
            //Determine whether value is invalid. If so set errorProvider near the combobox
            if(spLinkExpiration.Value < 1 || spLinkExpiration.Value > 999)
            {
                errorProvider.SetError(cmbLinkExpiration, SharedAddin.Resources.GUI.Forms.SendOptions.ValidationLinkExpirationNotInRange);
                return;
            }

            errorProvider.SetError(cmbLinkExpiration, "");
        }

        private void spLinkExpiration_OnTextChanged(object sender, EventArgs e)
        {
            if(sender is NumericUpDown)
            {
                // Text that does not parse as an int, such as "2.5" or "", makes TryParse leave i
                // at 0 and sets Value to 0, which raises the range error. "1000" parses, becomes
                // Value 1000, and is flagged as out of range.
                var i = 0;

                if(int.TryParse(((Control)sender).Text, out i))
                {
                    var val = (decimal)i;

                    ((NumericUpDown)sender).Value = val;
                }
                else
                {
                    ((NumericUpDown)sender).Value = 0;
                }

                if(i < 1 || i > 999)
                {
                    errorProvider.SetError(cmbLinkExpiration, SharedAddin.Resources.GUI.Forms.SendOptions.ValidationLinkExpirationNotInRange);
                }
            }
        }

        private bool ValidatedForm()
        {
            // ValidateChildren runs the Validating handlers of the two password boxes, the spinner
            // and the unit combo, and fails if any of them cancels. After that, the range and the
            // password match are checked again, so "abc" against "abd" is rejected only while a
            // password is required.
            if(ValidateChildren())
            {
                // Link expiration must be between 1 - 999
                if(spLinkExpiration.Value < 1 || spLinkExpiration.Value > 999)
                {
                    errorProvider.SetError(cmbLinkExpiration, SharedAddin.Resources.GUI.Forms.SendOptions.ValidationLinkExpirationNotInRange);
                    return false;
                }

                // Connect passwords must match
                if(chbRequirePasswordForDownload.Checked && !tbPassword.Text.Equals(tbPasswordConfirm.Text))
                {
                    errorProvider.SetError(tbPasswordConfirm,
                                           SharedAddin.Resources.GUI.Forms.SendOptions.ValidationErrorPasswordMismatch);
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both the number and the unit route through ValidateLinkExpiration, so changing either
        /// one rechecks the range and the server limit.
        /// </summary>
        private void spLinkExpiration_Validating(object sender, CancelEventArgs e)
        {
            ValidateLinkExpiration(e);
        }

        private void cmbLinkExpiration_Validating(object sender, CancelEventArgs e)
        {
            ValidateLinkExpiration(e);
        }

        private void tbPassword_Validating(object sender, CancelEventArgs e)
        {
            // An empty password is an error only while the checkbox is checked. Otherwise e.Cancel
            // stays at its default of false and any old error stays.
            if(chbRequirePasswordForDownload.Checked)
            {
                if(tbPassword.Text.Length == 0)
                {
                    errorProvider.SetError(tbPassword, SharedAddin.Resources.GUI.Forms.SendOptions.ValidationErrorPasswordNotProvided);
                    e.Cancel = true;
                    return;
                }

                errorProvider.SetError(tbPassword, string.Empty);
                e.Cancel = false;
            }
        }

        private void tbPasswordConfirm_Validating(object sender, CancelEventArgs e)
        {
            if(chbRequirePasswordForDownload.Checked)
            {
                if(tbPasswordConfirm.Text.Length == 0)
                {
                    errorProvider.SetError(tbPasswordConfirm,
                                           SharedAddin.Resources.GUI.Forms.SendOptions.ValidationErrorPasswordConfirmationNotProvided);
                    e.Cancel = true;
                    return;
                }

                errorProvider.SetError(tbPasswordConfirm, string.Empty);
                e.Cancel = false;
            }
        }

        private void ValidateLinkExpiration(CancelEventArgs e)
        {
            string expirationUnit;
            int unitIndex;

            lock(_serverPolicy)
            {
                // Math.Round on a decimal rounds to even by default: 2.5 becomes 2 and 3.5 becomes
                // 4. Rounding before the range check means 0.4 becomes 0 and is rejected.
                spLinkExpiration.Value = Math.Round(spLinkExpiration.Value);

                if(spLinkExpiration.Value < 1 || spLinkExpiration.Value > 999)
                {
                    errorProvider.SetError(cmbLinkExpiration, SharedAddin.Resources.GUI.Forms.SendOptions.ValidationLinkExpirationNotInRange);
                    e.Cancel = true;
                    return;
                }

                // If server policy enforces expiration, ensure it is not exceeded
                if(_serverPolicy.Settings.LinkExpirationEnabled)
                {
                    // Passes the server limit and the user's choice, each with its unit. A
                    // positive span is treated as the choice going over the limit. When the server
                    // sets no limit, passing the range check leaves e.Cancel and the error icon
                    // unchanged.
                    TimeSpan span = ClientPolicy.GetLinkExpirationTimeSpan
                        (_serverPolicy.Settings.LinkExpiration, _serverPolicy.Settings.LinkExpirationUnit,
                         (int)spLinkExpiration.Value, (LINK_EXPIRATION_UNIT)cmbLinkExpiration.SelectedIndex);

                    if(span.Ticks > 0)
                    {
                        unitIndex = (int)_serverPolicy.Settings.LinkExpirationUnit;
                        // The message uses the combo text at the server's unit index, so it is
                        // written in the same unit words the user sees; a 7-day server limit
                        // yields 7 and the text of that unit item.
                        expirationUnit = cmbLinkExpiration.Items[unitIndex].ToString();
                        errorProvider.SetError(cmbLinkExpiration,
                                               string.Format
                                                   (
                                                    SharedAddin.Resources.GUI.Forms.SendOptions.
                                                        ValidationErrorLinkExpirationExceedsServerLimit,
                                                    _serverPolicy.Settings.LinkExpiration, expirationUnit));
                        e.Cancel = true;
                        return;
                    }

                    errorProvider.SetError(cmbLinkExpiration, string.Empty);
                    e.Cancel = false;
                }
            }
        }

        public static void PurgeStaleSendOptionsRecords()
        {
            try
            {
                // Drafts are touched first, so entries for unsent drafts get a fresh timestamp and
                // are not purged. Items waiting in an outbox are not touched, so the purge step is
                // skipped while any outbox holds an item.
                TouchSendOptionsForDraftItems();

                // Only purge items if no items are in outboxes
                if(!ItemsInOutboxes())
                {
                    PurgeStaleRecords();
                }
            }
            catch(System.Exception ex)
            {
                // Any exception is logged and swallowed. A failure after the touch step leaves the
                // refreshed timestamps in place but purges nothing.
                Logger.Log.Error("Purging stale send options records", ex);
            }
        }

        private static void PurgeStaleRecords()
        {
            // Keys are collected first and removed in a second loop, because removing from a
            // dictionary while enumerating it throws InvalidOperationException.
            var keysToRemove = new List<string>();

            lock(SettingsMap)
            {
                foreach(var item in SettingsMap)
                {
                    if(IsStaleRecord(item.Value))
                    {
                        Logger.Log.Info(
                            string.Format("Stale send options record {0} found, preparing to purge record", item.Key));
                        keysToRemove.Add(item.Key);
                    }
                }

                foreach(var item in keysToRemove)
                {
                    Logger.Log.Info(string.Format("Removing send options with key {0}", item));
                    SettingsMap.Remove(item);
                }
            }
        }

        private static void TouchSendOptionsForDraftItems()
        {
            // The GUIDs are gathered from the Outlook folders without holding the lock. Only the
            // timestamp updates run under it, and GUIDs that have no entry are ignored.
            List<string> guids = GetSendOptionsGuidsFromDraftItems();

            lock(SettingsMap)
            {
                foreach(var guid in guids)
                {
                    if(SettingsMap.ContainsKey(guid))
                    {
                        Logger.Log.Info(string.Format("Touching send options with guid {0} for item in drafts folder", guid));
                        SettingsMap[guid].SettingsUpdated = DateTime.Now;
                    }
                }
            }
        }

        private static bool ItemsInOutboxes()
        {
            var folderManager = EntityFactory.FolderManager();
            // Walks every folder the folder manager returns as an outbox and returns true at the
            // first one that holds items. WithComCleanup wraps each COM object for release.
            using(var outboxes = folderManager.GetAllFoldersOfType(OlDefaultFolders.olFolderOutbox).WithComCleanup())
            {
                foreach(MAPIFolder outbox in outboxes.Resource.ComLinq<MAPIFolder>())
                {
                    if(ItemsInOutboxesHelper(outbox))
                    {
                        return true;
                    }
                }
            }

            Logger.Log.Debug("No items found in outbox during send options purging");
            return false;
        }

        private static bool ItemsInOutboxesHelper(MAPIFolder pOutbox)
        {
            using(var items = pOutbox.Items.WithComCleanup())
            {
                // Any item at all counts, whatever its type.
                if(items.Resource.Count > 0)
                {
                    Logger.Log.Debug("Items found in outbox during send options purging");
                    return true;
                }
            }
            return false;
        }

        private static bool IsStaleRecord(PackageSettings pPackageSettings)
        {
            DateTime updated = pPackageSettings.SettingsUpdated;
            // Uses local time. An entry updated 11 days ago gives TotalDays 11, which is greater
            // than 10, so it is stale.
            TimeSpan span = DateTime.Now.Subtract(updated);
            return span.TotalDays > SEND_OPTIONS_LIFETIME_IN_DAYS;
        }

        /// <summary>
        ///   Collects the send options guids of the items in the drafts folders
        /// </summary>
        private static List<string> GetSendOptionsGuidsFromDraftItems()
        {
            var guids = new List<string>();

            var folder = EntityFactory.FolderManager();
            // Covers every drafts folder the folder manager returns, not just one, and inspects
            // each item in each of them.
            using(var folders = folder.GetAllFoldersOfType(OlDefaultFolders.olFolderDrafts).WithComCleanup())
            {
                foreach(MAPIFolder thisItem in folders.Resource.ComLinq<MAPIFolder>())
                {
                    foreach(object item in thisItem.Items.ComLinq<object>())
                    {
                        GetSendOptionsGuidFromEmail(item, guids);
                    }
                }
            }
            return guids;
        }

        private static void GetSendOptionsGuidFromEmail(object pItem, List<string> pGuids)
        {
            string guid = string.Empty;

            // Items that are not MailItem are skipped, and an empty tag value is not added. The
            // same GUID may be added twice, which only sets the same timestamp again.
            if(pItem is MailItem)
            {
                using(var item = ((MailItem)pItem).WithComCleanup())
                {
                    var email = new Email(item.Resource);

                    if (email.Properties.HasProperty(Entity.Properties.SendOptionsGuidTag))
                    {
                        guid = email.Properties.GetPropertyValue(Entity.Properties.SendOptionsGuidTag);
                        if(!string.IsNullOrEmpty(guid))
                        {
                            Logger.Log.Info(string.Format("Obtained send options guid {0} from email with subject {1}",
                                                          guid, item.Resource.Subject));
                            pGuids.Add(guid);
                        }
                    }
                }
            }
        }

        public static void Serialize()
        {
            try
            {
                lock(SettingsMap)
                {
                    // FileMode.Create creates the file or truncates it, and FileShare.None keeps
                    // other openers out while it is written. The XML writer uses UTF-16
                    // (Encoding.Unicode).
                    using (var fileStream = new FileStream(_serializationPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, SERIALIZATION_BUFFER_SIZE, false))
                    {
                        var serializer = new XmlSerializer(typeof(SerializableDictionary<string, PackageSettings>));
                        var xmlWriter = new XmlTextWriter(fileStream, Encoding.Unicode);
                        serializer.Serialize(xmlWriter, SettingsMap);
                    }
                }
            }
            catch(System.Exception ex)
            {
                // A write failure is logged and not rethrown, and the map in memory is left
                // unchanged.
                Logger.Log.Error("Serializing send options map", ex);
            }
        }

        private static void Deserialize()
        {
            try
            {
                lock(SettingsMap)
                {
                    // A missing file leaves the map empty. A read or parse error is logged, and
                    // the map keeps whatever it held before.
                    if(File.Exists(_serializationPath))
                    {
                        using (FileStream fileStream = new FileStream(_serializationPath, FileMode.Open, FileAccess.Read, FileShare.Read, SERIALIZATION_BUFFER_SIZE, false))
                        {
                            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, PackageSettings>));
                            SettingsMap
                                = (SerializableDictionary<string, PackageSettings>)serializer.Deserialize(fileStream);
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                Logger.Log.Error("Deserializing send options map", ex);
            }
        }
        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases components, which holds errorProvider and the tooltip, before the base form
            // disposes itself.
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///   Required method for Designer support - do not modify
        ///   the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SendOptions));
            chbManageEmbeddedAttachments = new System.Windows.Forms.CheckBox();
            chbReceiveDownloadNotification = new System.Windows.Forms.CheckBox();
            chbLinkExpiration = new System.Windows.Forms.CheckBox();
            chbRequirePasswordForDownload = new System.Windows.Forms.CheckBox();
            tbPassword = new System.Windows.Forms.TextBox();
            cmbLinkExpiration = new System.Windows.Forms.ComboBox();
            lblPassword = new System.Windows.Forms.Label();
            btnCancel = new System.Windows.Forms.Button();
            btnOK = new System.Windows.Forms.Button();
            tbPasswordConfirm = new System.Windows.Forms.TextBox();
            lbPasswordConfirm = new System.Windows.Forms.Label();
            spLinkExpiration = new System.Windows.Forms.NumericUpDown();
            errorProvider = new System.Windows.Forms.ErrorProvider(components);
            chbSendPickupPageLinkOnly = new System.Windows.Forms.CheckBox();
            gbGeneralSendOptions = new System.Windows.Forms.GroupBox();
            chbExpireLinkOnFirstVisit = new System.Windows.Forms.CheckBox();
            chbPickupAuthentication = new System.Windows.Forms.CheckBox();
            gbLanguageSendOptions = new System.Windows.Forms.GroupBox();
            cmbLanguage = new SharedAddin.GUI.CustomControls.LanguageComboBox();
            lblLanguage = new System.Windows.Forms.Label();
            gbPasswordProtection = new System.Windows.Forms.GroupBox();
            pnlTop = new System.Windows.Forms.Panel();
            pnlBottom = new System.Windows.Forms.Panel();
            toolTipRequirePassword = new System.Windows.Forms.ToolTip(components);
            ((System.ComponentModel.ISupportInitialize)(spLinkExpiration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
            gbGeneralSendOptions.SuspendLayout();
            gbLanguageSendOptions.SuspendLayout();
            gbPasswordProtection.SuspendLayout();
            pnlTop.SuspendLayout();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // chbManageEmbeddedAttachments
            // 
            chbManageEmbeddedAttachments.AccessibleDescription = null;
            chbManageEmbeddedAttachments.AccessibleName = null;
            resources.ApplyResources(chbManageEmbeddedAttachments, "chbManageEmbeddedAttachments");
            chbManageEmbeddedAttachments.BackgroundImage = null;
            errorProvider.SetError(chbManageEmbeddedAttachments, resources.GetString("chbManageEmbeddedAttachments.Error"));
            chbManageEmbeddedAttachments.Font = null;
            errorProvider.SetIconAlignment(chbManageEmbeddedAttachments, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbManageEmbeddedAttachments.IconAlignment"))));
            errorProvider.SetIconPadding(chbManageEmbeddedAttachments, ((int)(resources.GetObject("chbManageEmbeddedAttachments.IconPadding"))));
            chbManageEmbeddedAttachments.Name = "chbManageEmbeddedAttachments";
            toolTipRequirePassword.SetToolTip(chbManageEmbeddedAttachments, resources.GetString("chbManageEmbeddedAttachments.ToolTip"));
            chbManageEmbeddedAttachments.UseVisualStyleBackColor = true;
            // 
            // chbReceiveDownloadNotification
            // 
            chbReceiveDownloadNotification.AccessibleDescription = null;
            chbReceiveDownloadNotification.AccessibleName = null;
            resources.ApplyResources(chbReceiveDownloadNotification, "chbReceiveDownloadNotification");
            chbReceiveDownloadNotification.BackgroundImage = null;
            errorProvider.SetError(chbReceiveDownloadNotification, resources.GetString("chbReceiveDownloadNotification.Error"));
            chbReceiveDownloadNotification.Font = null;
            errorProvider.SetIconAlignment(chbReceiveDownloadNotification, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbReceiveDownloadNotification.IconAlignment"))));
            errorProvider.SetIconPadding(chbReceiveDownloadNotification, ((int)(resources.GetObject("chbReceiveDownloadNotification.IconPadding"))));
            chbReceiveDownloadNotification.Name = "chbReceiveDownloadNotification";
            toolTipRequirePassword.SetToolTip(chbReceiveDownloadNotification, resources.GetString("chbReceiveDownloadNotification.ToolTip"));
            chbReceiveDownloadNotification.UseVisualStyleBackColor = true;
            // 
            // chbLinkExpiration
            // 
            chbLinkExpiration.AccessibleDescription = null;
            chbLinkExpiration.AccessibleName = null;
            resources.ApplyResources(chbLinkExpiration, "chbLinkExpiration");
            chbLinkExpiration.BackgroundImage = null;
            errorProvider.SetError(chbLinkExpiration, resources.GetString("chbLinkExpiration.Error"));
            chbLinkExpiration.Font = null;
            errorProvider.SetIconAlignment(chbLinkExpiration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbLinkExpiration.IconAlignment"))));
            errorProvider.SetIconPadding(chbLinkExpiration, ((int)(resources.GetObject("chbLinkExpiration.IconPadding"))));
            chbLinkExpiration.Name = "chbLinkExpiration";
            toolTipRequirePassword.SetToolTip(chbLinkExpiration, resources.GetString("chbLinkExpiration.ToolTip"));
            chbLinkExpiration.UseVisualStyleBackColor = true;
            // 
            // chbRequirePasswordForDownload
            // 
            chbRequirePasswordForDownload.AccessibleDescription = null;
            chbRequirePasswordForDownload.AccessibleName = null;
            resources.ApplyResources(chbRequirePasswordForDownload, "chbRequirePasswordForDownload");
            chbRequirePasswordForDownload.BackgroundImage = null;
            errorProvider.SetError(chbRequirePasswordForDownload, resources.GetString("chbRequirePasswordForDownload.Error"));
            chbRequirePasswordForDownload.Font = null;
            errorProvider.SetIconAlignment(chbRequirePasswordForDownload, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbRequirePasswordForDownload.IconAlignment"))));
            errorProvider.SetIconPadding(chbRequirePasswordForDownload, ((int)(resources.GetObject("chbRequirePasswordForDownload.IconPadding"))));
            chbRequirePasswordForDownload.Name = "chbRequirePasswordForDownload";
            toolTipRequirePassword.SetToolTip(chbRequirePasswordForDownload, resources.GetString("chbRequirePasswordForDownload.ToolTip"));
            chbRequirePasswordForDownload.UseVisualStyleBackColor = true;
            chbRequirePasswordForDownload.CheckedChanged += new System.EventHandler(chbRequirePasswordForDownload_CheckedChanged);
            // 
            // tbPassword
            // 
            tbPassword.AccessibleDescription = null;
            tbPassword.AccessibleName = null;
            resources.ApplyResources(tbPassword, "tbPassword");
            tbPassword.BackgroundImage = null;
            errorProvider.SetError(tbPassword, resources.GetString("tbPassword.Error"));
            tbPassword.Font = null;
            errorProvider.SetIconAlignment(tbPassword, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("tbPassword.IconAlignment"))));
            errorProvider.SetIconPadding(tbPassword, ((int)(resources.GetObject("tbPassword.IconPadding"))));
            tbPassword.Name = "tbPassword";
            toolTipRequirePassword.SetToolTip(tbPassword, resources.GetString("tbPassword.ToolTip"));
            tbPassword.Validating += new System.ComponentModel.CancelEventHandler(tbPassword_Validating);
            // 
            // cmbLinkExpiration
            // 
            cmbLinkExpiration.AccessibleDescription = null;
            cmbLinkExpiration.AccessibleName = null;
            resources.ApplyResources(cmbLinkExpiration, "cmbLinkExpiration");
            cmbLinkExpiration.BackgroundImage = null;
            cmbLinkExpiration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            errorProvider.SetError(cmbLinkExpiration, resources.GetString("cmbLinkExpiration.Error"));
            cmbLinkExpiration.Font = null;
            cmbLinkExpiration.FormattingEnabled = true;
            errorProvider.SetIconAlignment(cmbLinkExpiration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmbLinkExpiration.IconAlignment"))));
            errorProvider.SetIconPadding(cmbLinkExpiration, ((int)(resources.GetObject("cmbLinkExpiration.IconPadding"))));
            cmbLinkExpiration.Items.AddRange(new object[] {
            resources.GetString("cmbLinkExpiration.Items"),
            resources.GetString("cmbLinkExpiration.Items1"),
            resources.GetString("cmbLinkExpiration.Items2"),
            resources.GetString("cmbLinkExpiration.Items3"),
            resources.GetString("cmbLinkExpiration.Items4"),
            resources.GetString("cmbLinkExpiration.Items5")});
            cmbLinkExpiration.Name = "cmbLinkExpiration";
            toolTipRequirePassword.SetToolTip(cmbLinkExpiration, resources.GetString("cmbLinkExpiration.ToolTip"));
            cmbLinkExpiration.Validating += new System.ComponentModel.CancelEventHandler(cmbLinkExpiration_Validating);
            // 
            // lblPassword
            // 
            lblPassword.AccessibleDescription = null;
            lblPassword.AccessibleName = null;
            resources.ApplyResources(lblPassword, "lblPassword");
            errorProvider.SetError(lblPassword, resources.GetString("lblPassword.Error"));
            lblPassword.Font = null;
            errorProvider.SetIconAlignment(lblPassword, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblPassword.IconAlignment"))));
            errorProvider.SetIconPadding(lblPassword, ((int)(resources.GetObject("lblPassword.IconPadding"))));
            lblPassword.Name = "lblPassword";
            toolTipRequirePassword.SetToolTip(lblPassword, resources.GetString("lblPassword.ToolTip"));
            // 
            // btnCancel
            // 
            btnCancel.AccessibleDescription = null;
            btnCancel.AccessibleName = null;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.BackgroundImage = null;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            errorProvider.SetError(btnCancel, resources.GetString("btnCancel.Error"));
            btnCancel.Font = null;
            errorProvider.SetIconAlignment(btnCancel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnCancel.IconAlignment"))));
            errorProvider.SetIconPadding(btnCancel, ((int)(resources.GetObject("btnCancel.IconPadding"))));
            btnCancel.Name = "btnCancel";
            toolTipRequirePassword.SetToolTip(btnCancel, resources.GetString("btnCancel.ToolTip"));
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // btnOK
            // 
            btnOK.AccessibleDescription = null;
            btnOK.AccessibleName = null;
            resources.ApplyResources(btnOK, "btnOK");
            btnOK.BackgroundImage = null;
            errorProvider.SetError(btnOK, resources.GetString("btnOK.Error"));
            btnOK.Font = null;
            errorProvider.SetIconAlignment(btnOK, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnOK.IconAlignment"))));
            errorProvider.SetIconPadding(btnOK, ((int)(resources.GetObject("btnOK.IconPadding"))));
            btnOK.Name = "btnOK";
            toolTipRequirePassword.SetToolTip(btnOK, resources.GetString("btnOK.ToolTip"));
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new System.EventHandler(btnOK_Click);
            // 
            // tbPasswordConfirm
            // 
            tbPasswordConfirm.AccessibleDescription = null;
            tbPasswordConfirm.AccessibleName = null;
            resources.ApplyResources(tbPasswordConfirm, "tbPasswordConfirm");
            tbPasswordConfirm.BackgroundImage = null;
            errorProvider.SetError(tbPasswordConfirm, resources.GetString("tbPasswordConfirm.Error"));
            tbPasswordConfirm.Font = null;
            errorProvider.SetIconAlignment(tbPasswordConfirm, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("tbPasswordConfirm.IconAlignment"))));
            errorProvider.SetIconPadding(tbPasswordConfirm, ((int)(resources.GetObject("tbPasswordConfirm.IconPadding"))));
            tbPasswordConfirm.Name = "tbPasswordConfirm";
            toolTipRequirePassword.SetToolTip(tbPasswordConfirm, resources.GetString("tbPasswordConfirm.ToolTip"));
            tbPasswordConfirm.Validating += new System.ComponentModel.CancelEventHandler(tbPasswordConfirm_Validating);
            // 
            // lbPasswordConfirm
            // 
            lbPasswordConfirm.AccessibleDescription = null;
            lbPasswordConfirm.AccessibleName = null;
            resources.ApplyResources(lbPasswordConfirm, "lbPasswordConfirm");
            errorProvider.SetError(lbPasswordConfirm, resources.GetString("lbPasswordConfirm.Error"));
            lbPasswordConfirm.Font = null;
            errorProvider.SetIconAlignment(lbPasswordConfirm, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lbPasswordConfirm.IconAlignment"))));
            errorProvider.SetIconPadding(lbPasswordConfirm, ((int)(resources.GetObject("lbPasswordConfirm.IconPadding"))));
            lbPasswordConfirm.Name = "lbPasswordConfirm";
            toolTipRequirePassword.SetToolTip(lbPasswordConfirm, resources.GetString("lbPasswordConfirm.ToolTip"));
            // 
            // spLinkExpiration
            // 
            spLinkExpiration.AccessibleDescription = null;
            spLinkExpiration.AccessibleName = null;
            resources.ApplyResources(spLinkExpiration, "spLinkExpiration");
            errorProvider.SetError(spLinkExpiration, resources.GetString("spLinkExpiration.Error"));
            spLinkExpiration.Font = null;
            errorProvider.SetIconAlignment(spLinkExpiration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("spLinkExpiration.IconAlignment"))));
            errorProvider.SetIconPadding(spLinkExpiration, ((int)(resources.GetObject("spLinkExpiration.IconPadding"))));
            spLinkExpiration.Maximum = new decimal(new int[] {
            -1,
            -1,
            -1,
            0});
            spLinkExpiration.Minimum = new decimal(new int[] {
            -1,
            -1,
            -1,
            -2147483648});
            spLinkExpiration.Name = "spLinkExpiration";
            toolTipRequirePassword.SetToolTip(spLinkExpiration, resources.GetString("spLinkExpiration.ToolTip"));
            spLinkExpiration.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            spLinkExpiration.TextChanged += new System.EventHandler(spLinkExpiration_OnTextChanged);
            spLinkExpiration.ValueChanged += new System.EventHandler(spLinkExpiration_ValueChanged);
            spLinkExpiration.Validating += new System.ComponentModel.CancelEventHandler(spLinkExpiration_Validating);
            spLinkExpiration.Leave += new System.EventHandler(spLinkExpiration_Leave);
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            resources.ApplyResources(errorProvider, "errorProvider");
            // 
            // chbSendPickupPageLinkOnly
            // 
            chbSendPickupPageLinkOnly.AccessibleDescription = null;
            chbSendPickupPageLinkOnly.AccessibleName = null;
            resources.ApplyResources(chbSendPickupPageLinkOnly, "chbSendPickupPageLinkOnly");
            chbSendPickupPageLinkOnly.BackgroundImage = null;
            errorProvider.SetError(chbSendPickupPageLinkOnly, resources.GetString("chbSendPickupPageLinkOnly.Error"));
            chbSendPickupPageLinkOnly.Font = null;
            errorProvider.SetIconAlignment(chbSendPickupPageLinkOnly, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbSendPickupPageLinkOnly.IconAlignment"))));
            errorProvider.SetIconPadding(chbSendPickupPageLinkOnly, ((int)(resources.GetObject("chbSendPickupPageLinkOnly.IconPadding"))));
            chbSendPickupPageLinkOnly.Name = "chbSendPickupPageLinkOnly";
            toolTipRequirePassword.SetToolTip(chbSendPickupPageLinkOnly, resources.GetString("chbSendPickupPageLinkOnly.ToolTip"));
            chbSendPickupPageLinkOnly.UseVisualStyleBackColor = true;
            // 
            // gbGeneralSendOptions
            // 
            gbGeneralSendOptions.AccessibleDescription = null;
            gbGeneralSendOptions.AccessibleName = null;
            resources.ApplyResources(gbGeneralSendOptions, "gbGeneralSendOptions");
            gbGeneralSendOptions.BackgroundImage = null;
            gbGeneralSendOptions.Controls.Add(chbExpireLinkOnFirstVisit);
            gbGeneralSendOptions.Controls.Add(chbManageEmbeddedAttachments);
            gbGeneralSendOptions.Controls.Add(chbSendPickupPageLinkOnly);
            gbGeneralSendOptions.Controls.Add(spLinkExpiration);
            gbGeneralSendOptions.Controls.Add(chbReceiveDownloadNotification);
            gbGeneralSendOptions.Controls.Add(cmbLinkExpiration);
            gbGeneralSendOptions.Controls.Add(chbLinkExpiration);
            errorProvider.SetError(gbGeneralSendOptions, resources.GetString("gbGeneralSendOptions.Error"));
            gbGeneralSendOptions.Font = null;
            errorProvider.SetIconAlignment(gbGeneralSendOptions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbGeneralSendOptions.IconAlignment"))));
            errorProvider.SetIconPadding(gbGeneralSendOptions, ((int)(resources.GetObject("gbGeneralSendOptions.IconPadding"))));
            gbGeneralSendOptions.Name = "gbGeneralSendOptions";
            gbGeneralSendOptions.TabStop = false;
            toolTipRequirePassword.SetToolTip(gbGeneralSendOptions, resources.GetString("gbGeneralSendOptions.ToolTip"));
            // 
            // chbExpireLinkOnFirstVisit
            // 
            chbExpireLinkOnFirstVisit.AccessibleDescription = null;
            chbExpireLinkOnFirstVisit.AccessibleName = null;
            resources.ApplyResources(chbExpireLinkOnFirstVisit, "chbExpireLinkOnFirstVisit");
            chbExpireLinkOnFirstVisit.BackgroundImage = null;
            errorProvider.SetError(chbExpireLinkOnFirstVisit, resources.GetString("chbExpireLinkOnFirstVisit.Error"));
            chbExpireLinkOnFirstVisit.Font = null;
            errorProvider.SetIconAlignment(chbExpireLinkOnFirstVisit, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbExpireLinkOnFirstVisit.IconAlignment"))));
            errorProvider.SetIconPadding(chbExpireLinkOnFirstVisit, ((int)(resources.GetObject("chbExpireLinkOnFirstVisit.IconPadding"))));
            chbExpireLinkOnFirstVisit.Name = "chbExpireLinkOnFirstVisit";
            toolTipRequirePassword.SetToolTip(chbExpireLinkOnFirstVisit, resources.GetString("chbExpireLinkOnFirstVisit.ToolTip"));
            chbExpireLinkOnFirstVisit.UseVisualStyleBackColor = true;
            // 
            // chbPickupAuthentication
            // 
            chbPickupAuthentication.AccessibleDescription = null;
            chbPickupAuthentication.AccessibleName = null;
            resources.ApplyResources(chbPickupAuthentication, "chbPickupAuthentication");
            chbPickupAuthentication.BackgroundImage = null;
            errorProvider.SetError(chbPickupAuthentication, resources.GetString("chbPickupAuthentication.Error"));
            chbPickupAuthentication.Font = null;
            errorProvider.SetIconAlignment(chbPickupAuthentication, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chbPickupAuthentication.IconAlignment"))));
            errorProvider.SetIconPadding(chbPickupAuthentication, ((int)(resources.GetObject("chbPickupAuthentication.IconPadding"))));
            chbPickupAuthentication.Name = "chbPickupAuthentication";
            toolTipRequirePassword.SetToolTip(chbPickupAuthentication, resources.GetString("chbPickupAuthentication.ToolTip"));
            chbPickupAuthentication.UseVisualStyleBackColor = true;
            // 
            // gbLanguageSendOptions
            // 
            gbLanguageSendOptions.AccessibleDescription = null;
            gbLanguageSendOptions.AccessibleName = null;
            resources.ApplyResources(gbLanguageSendOptions, "gbLanguageSendOptions");
            gbLanguageSendOptions.BackgroundImage = null;
            gbLanguageSendOptions.Controls.Add(cmbLanguage);
            gbLanguageSendOptions.Controls.Add(lblLanguage);
            errorProvider.SetError(gbLanguageSendOptions, resources.GetString("gbLanguageSendOptions.Error"));
            gbLanguageSendOptions.Font = null;
            errorProvider.SetIconAlignment(gbLanguageSendOptions, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbLanguageSendOptions.IconAlignment"))));
            errorProvider.SetIconPadding(gbLanguageSendOptions, ((int)(resources.GetObject("gbLanguageSendOptions.IconPadding"))));
            gbLanguageSendOptions.Name = "gbLanguageSendOptions";
            gbLanguageSendOptions.TabStop = false;
            toolTipRequirePassword.SetToolTip(gbLanguageSendOptions, resources.GetString("gbLanguageSendOptions.ToolTip"));
            // 
            // cmbLanguage
            // 
            cmbLanguage.AccessibleDescription = null;
            cmbLanguage.AccessibleName = null;
            resources.ApplyResources(cmbLanguage, "cmbLanguage");
            cmbLanguage.BackgroundImage = null;
            cmbLanguage.DisplayMember = "CultureDescription";
            cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            errorProvider.SetError(cmbLanguage, resources.GetString("cmbLanguage.Error"));
            cmbLanguage.Font = null;
            cmbLanguage.FormattingEnabled = true;
            errorProvider.SetIconAlignment(cmbLanguage, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("cmbLanguage.IconAlignment"))));
            errorProvider.SetIconPadding(cmbLanguage, ((int)(resources.GetObject("cmbLanguage.IconPadding"))));
            cmbLanguage.Name = "cmbLanguage";
            cmbLanguage.Sorted = true;
            toolTipRequirePassword.SetToolTip(cmbLanguage, resources.GetString("cmbLanguage.ToolTip"));
            cmbLanguage.ValueMember = "CultureName";
            cmbLanguage.EnabledChanged += new System.EventHandler(cmbLanguage_EnabledChanged);
            // 
            // lblLanguage
            // 
            lblLanguage.AccessibleDescription = null;
            lblLanguage.AccessibleName = null;
            resources.ApplyResources(lblLanguage, "lblLanguage");
            errorProvider.SetError(lblLanguage, resources.GetString("lblLanguage.Error"));
            lblLanguage.Font = null;
            errorProvider.SetIconAlignment(lblLanguage, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblLanguage.IconAlignment"))));
            errorProvider.SetIconPadding(lblLanguage, ((int)(resources.GetObject("lblLanguage.IconPadding"))));
            lblLanguage.Name = "lblLanguage";
            toolTipRequirePassword.SetToolTip(lblLanguage, resources.GetString("lblLanguage.ToolTip"));
            // 
            // gbPasswordProtection
            // 
            gbPasswordProtection.AccessibleDescription = null;
            gbPasswordProtection.AccessibleName = null;
            resources.ApplyResources(gbPasswordProtection, "gbPasswordProtection");
            gbPasswordProtection.BackgroundImage = null;
            gbPasswordProtection.Controls.Add(chbPickupAuthentication);
            gbPasswordProtection.Controls.Add(chbRequirePasswordForDownload);
            gbPasswordProtection.Controls.Add(tbPasswordConfirm);
            gbPasswordProtection.Controls.Add(tbPassword);
            gbPasswordProtection.Controls.Add(lbPasswordConfirm);
            gbPasswordProtection.Controls.Add(lblPassword);
            errorProvider.SetError(gbPasswordProtection, resources.GetString("gbPasswordProtection.Error"));
            gbPasswordProtection.Font = null;
            errorProvider.SetIconAlignment(gbPasswordProtection, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbPasswordProtection.IconAlignment"))));
            errorProvider.SetIconPadding(gbPasswordProtection, ((int)(resources.GetObject("gbPasswordProtection.IconPadding"))));
            gbPasswordProtection.Name = "gbPasswordProtection";
            gbPasswordProtection.TabStop = false;
            toolTipRequirePassword.SetToolTip(gbPasswordProtection, resources.GetString("gbPasswordProtection.ToolTip"));
            // 
            // pnlTop
            // 
            pnlTop.AccessibleDescription = null;
            pnlTop.AccessibleName = null;
            resources.ApplyResources(pnlTop, "pnlTop");
            pnlTop.BackgroundImage = null;
            pnlTop.Controls.Add(gbGeneralSendOptions);
            pnlTop.Controls.Add(gbPasswordProtection);
            pnlTop.Controls.Add(gbLanguageSendOptions);
            errorProvider.SetError(pnlTop, resources.GetString("pnlTop.Error"));
            pnlTop.Font = null;
            errorProvider.SetIconAlignment(pnlTop, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlTop.IconAlignment"))));
            errorProvider.SetIconPadding(pnlTop, ((int)(resources.GetObject("pnlTop.IconPadding"))));
            pnlTop.Name = "pnlTop";
            toolTipRequirePassword.SetToolTip(pnlTop, resources.GetString("pnlTop.ToolTip"));
            // 
            // pnlBottom
            // 
            pnlBottom.AccessibleDescription = null;
            pnlBottom.AccessibleName = null;
            resources.ApplyResources(pnlBottom, "pnlBottom");
            pnlBottom.BackgroundImage = null;
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Controls.Add(btnOK);
            errorProvider.SetError(pnlBottom, resources.GetString("pnlBottom.Error"));
            pnlBottom.Font = null;
            errorProvider.SetIconAlignment(pnlBottom, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlBottom.IconAlignment"))));
            errorProvider.SetIconPadding(pnlBottom, ((int)(resources.GetObject("pnlBottom.IconPadding"))));
            pnlBottom.Name = "pnlBottom";
            toolTipRequirePassword.SetToolTip(pnlBottom, resources.GetString("pnlBottom.ToolTip"));
            // 
            // SendOptions
            // 
            AcceptButton = btnOK;
            AccessibleDescription = null;
            AccessibleName = null;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            BackgroundImage = null;
            CancelButton = btnCancel;
            Controls.Add(pnlTop);
            Controls.Add(pnlBottom);
            Font = null;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = SharedAddin.Resources.GUI.Images.MailExpress;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SendOptions";
            SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            toolTipRequirePassword.SetToolTip(this, resources.GetString("$this.ToolTip"));
            Load += new System.EventHandler(SendOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(spLinkExpiration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
            gbGeneralSendOptions.ResumeLayout(false);
            gbGeneralSendOptions.PerformLayout();
            gbLanguageSendOptions.ResumeLayout(false);
            gbLanguageSendOptions.PerformLayout();
            gbPasswordProtection.ResumeLayout(false);
            gbPasswordProtection.PerformLayout();
            pnlTop.ResumeLayout(false);
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
    // ReSharper restore InconsistentNaming
}
