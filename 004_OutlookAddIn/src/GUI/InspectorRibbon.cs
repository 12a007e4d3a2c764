/*
 * Supplies the Outlook mail compose ribbon and answers every Office ribbon callback for its
 * controls: an attach-file button and three checkbox menus for link expiration, authentication and
 * notifications. GetCustomUI hands Office the embedded ribbon XML. The label, tip, visible,
 * enabled and pressed callbacks then answer per control by matching control.Id against the id
 * constants. Pressed state reads the current email's package settings from _sendOptions and falls
 * back to client policy when that email has none. A click copies those settings, or creates them
 * from client policy, changes one field, stores them back and invalidates every control so Office
 * asks again. Initialize must run before any callback that touches the injected services, and
 * InspectorRibbon_Load must run before invalidation has any effect.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using OutlookAddIn.Entity;
using OutlookAddIn.Resources.GUI;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;

namespace OutlookAddIn.GUI
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class InspectorRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Each callback below tells controls apart only by comparing control.Id with these
        /// constants, so a ribbon control whose id matches none of them gets the callbacks'
        /// fallback answer: false, an empty string or IMMEDIATELY.
        /// </summary>
        private const string INSPECTOR_RIBBON_GROUP_ID = "inspectorGroup";

        private const string ATTACH_FILE_BUTTON_ID = "btnAttachFile";
        private const string EXPIRE_FILE_LINK_MENU_ID = "menuExpireFileLinks";

        private const string EXPIRE_IMMEDIATELY_CHECKBOX_ID = "cbExpireImmediately";
        private const string EXPIRE_IN_DAY_CHECKBOX_ID = "cbExpireInDay";
        private const string EXPIRE_IN_WEEK_CHECKBOX_ID = "cbExpireInWeek";
        private const string EXPIRE_IN_MONTH_CHECKBOX_ID = "cbExpireInMonth";
        private const string EXPIRE_IN_YEAR_CHECKBOX_ID = "cbExpireInYear";
        private const string EXPIRE_IN_SERVER_TIME_CHECKBOX_ID = "cbExpireInServerTime";

        private const string AUTHENTICATION_MENU_ID = "menuAuthentication";
        private const string AUTHENTICATION_NONE_CHECKBOX_ID = "cbAuthenticationNone";
        private const string AUTHENTICATION_REQUIRED_CHECKBOX_ID = "cbAuthenticationRequired";

        private const string NOTIFICATIONS_MENU_ID = "menuNotifications";
        private const string NOTIFICATIONS_NONE_CHECKBOX_ID = "cbNotifyNone";
        private const string NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID = "cbNotifyImmediately";
        private const string NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID = "cbItemSendDailyDigest";

        private const string RIBBON_XML_RESOURCE_NAME = "OutlookAddIn.GUI.InspectorRibbon.xml";

        /// <summary>
        /// Created in Initialize, so the two attach-file callbacks use a null-conditional call and
        /// do nothing before that.
        /// </summary>
        private InspectorButtons _inspectorButtons;
        private IAddinSettings _addinSettings;
        private IClientPolicy _clientPolicy;
        private IServerPolicy _serverPolicy;
        /// <summary>
        /// Holds the editor for the current inline response: it is replaced on each inline response
        /// and disposed when that response closes.
        /// </summary>
        private IEmailEditor _emailEditor;
        private IAddinState _addinState;
        private ISendOptions _sendOptions;
        private IEntityFactory _entityFactory;
        private Application _application;
        private Explorer _explorer;

        /// <summary>
        /// Stays null until Office calls InspectorRibbon_Load; every invalidation goes through ?.,
        /// so calls made before the ribbon loads are skipped.
        /// </summary>
        public IRibbonUI RibbonUI { get; set; }

        public virtual void Initialize(
            Application pApplication,
            IAddinState pAddinState,
            ISendOptions pSendOptions,
            IAddinSettings pAddinSettings,
            IServerPolicy pServerPolicy,
            IClientPolicy pClientPolicy,
            IOutlookMessageBox pOutlookMessageBox,
            IEntityFactory pEntityFactory)
        {
            _application = pApplication;
            _addinState = pAddinState;
            _sendOptions = pSendOptions;
            _addinSettings = pAddinSettings;
            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _entityFactory = pEntityFactory;
            // Takes the explorer that is active when Initialize runs; it is not refreshed later.
            _explorer = _application.ActiveExplorer();
            _inspectorButtons = new InspectorButtons(pApplication, pAddinSettings, pAddinState, pClientPolicy, pServerPolicy, pOutlookMessageBox, pEntityFactory);
            HookupInlineResponseEventHandlers();
            // Server policy decides which expiration items are visible, the server-time label and
            // whether the authentication menu is enabled, so any policy change forces every
            // control to be asked again.
            _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;
        }

        /// <summary>
        /// Invalidates the group and then each control by id, so Office calls the label, visible,
        /// enabled and pressed callbacks for all of them again; pContext is not used.
        /// </summary>
        public void InvalidateInspectorControls(object pContext)
        {
            RibbonUI?.InvalidateControl(INSPECTOR_RIBBON_GROUP_ID);

            RibbonUI?.InvalidateControl(ATTACH_FILE_BUTTON_ID);
            RibbonUI?.InvalidateControl(EXPIRE_FILE_LINK_MENU_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IMMEDIATELY_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_DAY_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_WEEK_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_MONTH_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_YEAR_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(AUTHENTICATION_MENU_ID);
            RibbonUI?.InvalidateControl(AUTHENTICATION_NONE_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(AUTHENTICATION_REQUIRED_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_MENU_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_NONE_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID);
        }

        #region IRibbonExtensibility Members 

        /// <summary>
        /// Office calls this once for each ribbon type; only the mail compose ribbon gets the
        /// embedded XML, and every other ribbon id gets an empty string.
        /// </summary>
        public virtual string GetCustomUI(string ribbonID)
        {
            if (ribbonID == "Microsoft.Outlook.Mail.Compose")
            {
                // Returns null if no manifest resource matches the name.
                return GetResourceText(RIBBON_XML_RESOURCE_NAME);
            }

            return string.Empty;
        }

        private void _serverPolicy_PolicyChanged(object sender, EventArgs e)
        {
            InvalidateInspectorControls(null);
        }

        /// <summary>
        /// Refreshes the controls before making a new editor for the inline response; a
        /// non-MailItem reaches the factory as null because of the as cast.
        /// </summary>
        private void InlineResponseEventHandler(object Item)
        {
            InvalidateInspectorControls(null);
            _emailEditor = _entityFactory.CreateEmailEditor(Item as MailItem, true);
        }

        private void InlineResponseCloseEventHandler()
        {
            _emailEditor?.Dispose();
        }

        #endregion

        #region Ribbon Callbacks 

        public void InspectorRibbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            RibbonUI = ribbonUI;
        }

        public bool InspectorRibbon_GetEnabled(IRibbonControl control)
        {
            // Before Initialize there is no state object, and the controls report as enabled.
            if (_addinState == null) return true;
            return !_addinState.IsDisabled();
        }

        #region expire menu 

        /// <summary>
        /// Shows a duration item only when the server maximum leaves room for it. The server's
        /// count and unit are turned into seconds, then into the largest whole unit, and each of
        /// the four duration ids is checked against that unit. Any other id, including the
        /// immediately and server-time items, gets false if bound to this callback.
        /// </summary>
        public bool ExpireFileLinksMenuItem_GetVisible(IRibbonControl control)
        {
            var maxSeconds = DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
            var maxUnit = DateUtils.GetMaxUnitFromSeconds(maxSeconds);

            return ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.DAY, control.Id, EXPIRE_IN_DAY_CHECKBOX_ID)
                || ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.WEEK, control.Id, EXPIRE_IN_WEEK_CHECKBOX_ID)
                || ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.MONTH, control.Id, EXPIRE_IN_MONTH_CHECKBOX_ID)
                || ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.YEAR, control.Id, EXPIRE_IN_YEAR_CHECKBOX_ID);
        }

        /// <summary>
        /// Relies on the numeric order of EXPIRATION_UNIT. An item shows when its unit is below the
        /// maximum unit, or equal to it while the server's raw Expiration count is above 1. For
        /// example, if maxUnit is WEEK and Expiration is 1, the day item shows (DAY &lt; WEEK), but
        /// the week item does not, because 1 is not above 1.
        /// </summary>
        private bool ShouldDisplayExpireMenuItem(EXPIRATION_UNIT pMaxUnit, EXPIRATION_UNIT pExpectedExpirationUnit, string pActualControlId, string pExpectedControlId)
        {
            return ((pMaxUnit > pExpectedExpirationUnit) || (pMaxUnit == pExpectedExpirationUnit && _serverPolicy.Settings.Expiration > 1)) && pActualControlId.Equals(pExpectedControlId);
        }

        public bool ExpireFileLinksMenuItem_GetPressed(IRibbonControl control)
        {
            // Builds an email wrapper for the item the control belongs to, so settings are looked
            // up for that email.
            var outlookItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var emailEditor = _entityFactory.CreateEmail(outlookItem);
            var emailPackageSettings = _sendOptions.GetPackageSettingsForEmail(emailEditor) as IPackageSettings;

            // An email that has its own package settings is answered from them alone; client
            // policy is only the default for emails not yet changed.
            if (emailPackageSettings != null)
            {
                // The stored unit matches at most one checkbox id, so only one expiration item
                // reports pressed and the menu acts like a radio group.
                if (emailPackageSettings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY && control.Id.Equals(EXPIRE_IMMEDIATELY_CHECKBOX_ID)) return true;
                if (emailPackageSettings.ExpirationUnit == EXPIRATION_UNIT.DAY && control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID)) return true;
                if (emailPackageSettings.ExpirationUnit == EXPIRATION_UNIT.WEEK && control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID)) return true;
                if (emailPackageSettings.ExpirationUnit == EXPIRATION_UNIT.MONTH && control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID)) return true;
                if (emailPackageSettings.ExpirationUnit == EXPIRATION_UNIT.YEAR && control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID)) return true;
                if (emailPackageSettings.ExpirationUnit == EXPIRATION_UNIT.MAX_ALLOWED && control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID)) return true;

                return false;
            }

            // Fallback to client policy defaults, using the same unit-to-id mapping as above.
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY && control.Id.Equals(EXPIRE_IMMEDIATELY_CHECKBOX_ID)) return true;
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.DAY && control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID)) return true;
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.WEEK && control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID)) return true;
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.MONTH && control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID)) return true;
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.YEAR && control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID)) return true;
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.MAX_ALLOWED && control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID)) return true;

            return false;
        }

        /// <summary>
        /// Writes the chosen expiration unit into the current email's package settings.
        /// </summary>
        public void ExpireFileLinksMenuItem_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            var outlookItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var emailEditor = _entityFactory.CreateEmail(outlookItem);
            // Any id not matched below, including the immediately checkbox, leaves IMMEDIATELY
            // selected.
            var selectedUnit = EXPIRATION_UNIT.IMMEDIATELY;

            if (control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID)) selectedUnit = EXPIRATION_UNIT.DAY;
            else if (control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID)) selectedUnit = EXPIRATION_UNIT.WEEK;
            else if (control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID)) selectedUnit = EXPIRATION_UNIT.MONTH;
            else if (control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID)) selectedUnit = EXPIRATION_UNIT.YEAR;
            else if (control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID)) selectedUnit = EXPIRATION_UNIT.MAX_ALLOWED;

            // Reuses the email's existing settings so its other choices are kept; otherwise new
            // settings are made from client policy.
            var emailPackageSettings = _sendOptions.GetPackageSettingsForEmail(emailEditor) as IPackageSettings ?? new PackageSettings(_clientPolicy);

            emailPackageSettings.ExpirationUnit = selectedUnit;

            // The server-time choice copies the server's count, so the unit is paired with that
            // count. Every other unit except IMMEDIATELY gets a count of 1, giving one day, one
            // week and so on. IMMEDIATELY leaves the stored count as it was.
            if (selectedUnit == EXPIRATION_UNIT.MAX_ALLOWED)
            {
                emailPackageSettings.Expiration = _serverPolicy.Settings.Expiration;
            }
            else if (selectedUnit != EXPIRATION_UNIT.IMMEDIATELY)
            {
                emailPackageSettings.Expiration = 1;
            }

            // Storing the settings is what makes the choice stick: the pressed callbacks read them
            // back through GetPackageSettingsForEmail.
            _sendOptions.UpdatePackageSettingsForEmail(emailEditor, emailPackageSettings);

            // Invalidation makes Office re-query every checkbox, so the one pressed before is
            // cleared.
            InvalidateInspectorControls(null);
        }

        #endregion

        #region authentication menu 

        /// <summary>
        /// Reports which authentication checkbox is pressed, from the email's own settings when
        /// present and from client policy otherwise; exactly one of the two ids matches any boolean
        /// value.
        /// </summary>
        public bool AuthenticationMenuItem_GetPressed(IRibbonControl control)
        {
            var outlookItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var emailEditor = _entityFactory.CreateEmail(outlookItem);
            var emailPackageSettings = _sendOptions.GetPackageSettingsForEmail(emailEditor) as IPackageSettings;

            if (emailPackageSettings != null)
            {
                if (emailPackageSettings.AuthenticationRequired == false && control.Id.Equals(AUTHENTICATION_NONE_CHECKBOX_ID)) return true;
                if (emailPackageSettings.AuthenticationRequired && control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID)) return true;

                return false;
            }
            else
            {
                if (_clientPolicy.Settings.AuthenticationRequired == false && control.Id.Equals(AUTHENTICATION_NONE_CHECKBOX_ID)) return true;
                if (_clientPolicy.Settings.AuthenticationRequired && control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID)) return true;

                return false;
            }
        }

        /// <summary>
        /// Only the required checkbox sets authentication on; a click on any other id turns it off.
        /// </summary>
        public void AuthenticationMenuItem_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            var outlookItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var emailEditor = _entityFactory.CreateEmail(outlookItem);
            var authenticationRequired = false;

            if (control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID)) authenticationRequired = true;

            // Same copy-or-create step as the expiration click, so the email's expiration and
            // notification choices are kept.
            var emailPackageSettings = _sendOptions.GetPackageSettingsForEmail(emailEditor) as IPackageSettings ?? new PackageSettings(_clientPolicy);

            emailPackageSettings.AuthenticationRequired = authenticationRequired;

            _sendOptions.UpdatePackageSettingsForEmail(emailEditor, emailPackageSettings);

            // Office asks both checkboxes again, so the one no longer chosen shows as unpressed.
            InvalidateInspectorControls(null);
        }

        #endregion

        #region notifications menu 

        /// <summary>
        /// Each notification frequency maps to one checkbox id. A frequency outside NONE,
        /// IMMEDIATELY and DAILY leaves every item unpressed.
        /// </summary>
        public bool NotificationsMenuItem_GetPressed(IRibbonControl control)
        {
            var outlookItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var emailEditor = _entityFactory.CreateEmail(outlookItem);
            var emailPackageSettings = _sendOptions.GetPackageSettingsForEmail(emailEditor) as IPackageSettings;

            if (emailPackageSettings != null)
            {
                if (emailPackageSettings.NotificationFrequency == NOTIFICATION_FREQUENCY.NONE && control.Id.Equals(NOTIFICATIONS_NONE_CHECKBOX_ID)) return true;
                if (emailPackageSettings.NotificationFrequency == NOTIFICATION_FREQUENCY.IMMEDIATELY && control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID)) return true;
                if (emailPackageSettings.NotificationFrequency == NOTIFICATION_FREQUENCY.DAILY && control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID)) return true;

                return false;
            }
            else
            {
                if (_clientPolicy.Settings.NotificationFrequency == NOTIFICATION_FREQUENCY.NONE && control.Id.Equals(NOTIFICATIONS_NONE_CHECKBOX_ID)) return true;
                if (_clientPolicy.Settings.NotificationFrequency == NOTIFICATION_FREQUENCY.IMMEDIATELY && control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID)) return true;
                if (_clientPolicy.Settings.NotificationFrequency == NOTIFICATION_FREQUENCY.DAILY && control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID)) return true;

                return false;
            }
        }

        /// <summary>
        /// Maps the clicked id to a frequency; unmatched ids, including the none checkbox, keep
        /// NONE. The two ifs test different ids, so at most one applies.
        /// </summary>
        public void NotificationsMenuItem_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            var outlookItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var emailEditor = _entityFactory.CreateEmail(outlookItem);
            var notificationFrequency = NOTIFICATION_FREQUENCY.NONE;

            if (control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID)) notificationFrequency = NOTIFICATION_FREQUENCY.IMMEDIATELY;
            if (control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID)) notificationFrequency = NOTIFICATION_FREQUENCY.DAILY;

            // Reuses the email's settings or starts from client policy, then changes only the
            // notification frequency.
            var emailPackageSettings = _sendOptions.GetPackageSettingsForEmail(emailEditor) as IPackageSettings ?? new PackageSettings(_clientPolicy);

            emailPackageSettings.NotificationFrequency = notificationFrequency;

            _sendOptions.UpdatePackageSettingsForEmail(emailEditor, emailPackageSettings);

            InvalidateInspectorControls(null);
        }

        #endregion

        /// <summary>
        /// A disabled add-in wins over policy. When the server requires authentication the menu is
        /// disabled, so the per-email choice cannot be changed from here.
        /// </summary>
        public bool AuthenticationMenu_GetEnabled(IRibbonControl control)
        {
            if (_addinState != null && _addinState.IsDisabled()) return false;

            return !_serverPolicy.Settings.AuthenticationRequired;
        }

        /// <summary>
        /// Passes the control's context, the window the click came from, to InspectorButtons;
        /// pCancelDefault is not used.
        /// </summary>
        public void btnAttachFileOverride_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            _inspectorButtons?.btnAttachFileOverride_Click(control.Context);
        }

        /// <summary>
        /// Returns the same bitmap for any control bound to this callback.
        /// </summary>
        public Bitmap InspectorRibbon_GetAttachFileImage(IRibbonControl control)
        {
            return Resources.GUI.Images.GoldPaperclip;
        }

        /// <summary>
        /// Same path as the override handler, without the cancel flag.
        /// </summary>
        public void btnAttachFile_OnClick(IRibbonControl control)
        {
            _inspectorButtons?.btnAttachFile_Click(control.Context);
        }
        
        /// <summary>
        /// Returns the label for each known id from the localized resources, or an empty string for
        /// any other id. The group label is a fixed literal.
        /// </summary>
        public string InspectorRibbon_GetLabel(IRibbonControl control)
        {
            if (control.Id.Equals(INSPECTOR_RIBBON_GROUP_ID))
            {
                return "EFT Outlook Add-in";
            }
            else if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAttachFile;
            }
            else if (control.Id.Equals(EXPIRE_FILE_LINK_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireFileLinks;
            }
            else if (control.Id.Equals(EXPIRE_IMMEDIATELY_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireImmediately;
            }
            else if (control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInDay;
            }
            else if (control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInWeek;
            }
            else if (control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInMonth;
            }
            else if (control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInYear;
            }
            else if (control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID))
            {
                // Built on each request from current server policy, so after a policy change and
                // invalidation the label shows the new limit.
                return GetExpirationInServerTimeLabel();
            }
            else if (control.Id.Equals(AUTHENTICATION_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAuthentication;
            }
            else if (control.Id.Equals(AUTHENTICATION_NONE_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAuthenticationNone;
            }
            else if (control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAuthenticationRequired;
            }
            else if (control.Id.Equals(NOTIFICATIONS_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotifications;
            }
            else if (control.Id.Equals(NOTIFICATIONS_NONE_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotificationsNone;
            }
            else if (control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotificationsImmediately;
            }
            else if (control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotificationsDailyDigest;
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills the server-time label format with the server's Expiration count and its unit in
        /// readable, lower-case form, so a count of 30 is shown with its unit word.
        /// </summary>
        private string GetExpirationInServerTimeLabel()
        {
            var maxSeconds = DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
            var maxUnit = DateUtils.GetMaxUnitFromSeconds(maxSeconds);
            var expirationUnitString = DateUtils.ConvertExpirationToReadable(_serverPolicy.Settings.ExpirationUnit);

            return string.Format(Resources.GUI.InspectorRibbon.LabelExpireInServerTime, _serverPolicy.Settings.Expiration, expirationUnitString.ToLower());
        }

        /// <summary>
        /// Only the attach-file button and the three menus have screentips; the checkbox items and
        /// any other id get an empty string.
        /// </summary>
        public string InspectorRibbon_GetScreentip(IRibbonControl control)
        {
            if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
            {
                return Resources.GUI.InspectorRibbon.ButtonAttachFileScreenTip;
            }
            else if (control.Id.Equals(EXPIRE_FILE_LINK_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuExpireFileLinksScreenTip;
            }
            else if (control.Id.Equals(AUTHENTICATION_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuAuthenticationScreenTip;
            }
            else if (control.Id.Equals(NOTIFICATIONS_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuNotificationsScreenTip;
            }

            return string.Empty;
        }

        /// <summary>
        /// While the add-in is disabled, every control shows the same disabled supertip, whatever
        /// its id.
        /// </summary>
        public string InspectorRibbon_GetSupertip(IRibbonControl control)
        {
            if (_addinState != null && _addinState.IsDisabled())
                return string.Format(Resources.GUI.InspectorRibbon.ButtonDisabledSuperTip, "EFT Outlook Add-in");

            // The attach-file supertip is a format string filled with the add-in name; the menu
            // supertips are used as stored.
            if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
            {
                return string.Format(Resources.GUI.InspectorRibbon.ButtonAttachFileSuperTip, "EFT Outlook Add-in");
            }
            else if (control.Id.Equals(EXPIRE_FILE_LINK_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuExpireFileLinksSuperTip;
            }
            else if (control.Id.Equals(AUTHENTICATION_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuAuthenticationSuperTip;
            }
            else if (control.Id.Equals(NOTIFICATIONS_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuNotificationsSuperTip;
            }

            return string.Empty;
        }

        #endregion

        #region Helpers 

        /// <summary>
        /// Finds a manifest resource by case-insensitive name and returns its whole text; the first
        /// match is read, and null is returned when nothing matches.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            for (var i = 0; i < resourceNames.Length; ++i)
            {
                // Compared ordinally and ignoring case, so the name must match in spelling but not
                // in letter case.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The using block disposes the reader, and with it the resource stream it
                    // reads from.
                    using (var stream = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (stream != null)
                            return stream.ReadToEnd();
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
