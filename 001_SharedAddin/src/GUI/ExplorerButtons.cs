using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using SharedAddin.Entity;
using SharedAddin.GUI.Forms;
using SharedAddin.Log;
using SharedAddin.Settings;

namespace SharedAddin.GUI
{
    /// <summary>
    /// Handlers for the main-window buttons, shared by the Outlook 2003 command bar popup and the
    /// Outlook 2010 ribbon; the counterpart of InspectorButtons. The developer tools and about
    /// forms belong to the caller, which also watches them.
    /// </summary>
    public sealed class ExplorerButtons
    {
        private readonly Microsoft.Office.Interop.Outlook.Application _application;
        private readonly AddinState _addinState;
        private readonly ClientPolicy _clientPolicy;
        private readonly ServerPolicy _serverPolicy;
        private readonly DeveloperTools _frmDeveloperTools;
        private readonly AboutBox _frmAboutBox;

        public ExplorerButtons(DeveloperTools pFrmDeveloperTools, AboutBox pFrmAboutBox)
        {
            _application = Addin.Application;
            _addinState = AddinState.Instance;
            _clientPolicy = ClientPolicy.Instance;
            _serverPolicy = ServerPolicy.Instance;
            _frmDeveloperTools = pFrmDeveloperTools;
            _frmAboutBox = pFrmAboutBox;
        }

        #region public instance methods
        public void btnMessageOptions_Click()
        {
            try
            {
                var messageOptions = new MessageOptions();

                // The policy closes the open dialog when the administrator changes the policy.
                _clientPolicy.PolicyForm = messageOptions;
                messageOptions.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Message options button event handler", ex);
            }
        }

        /// <summary>
        /// Opens a new message holding the server's sample invitation in Outlook's language, marked
        /// as an account invitation, so that sending it invites its recipients.
        /// </summary>
        public void btnSendInvite_Click()
        {
            try
            {
                SampleInvitation invitation = GetSampleInvitation();
                Email email = Email.CreateMailItem();

                if (invitation != null)
                {
                    email.MailItem.Subject = invitation.Subject;
                    email.MailItem.HTMLBody = invitation.HTML;
                }

                SendOptions.UpdatePackageSettingsForEmail(email, new PackageSettings { AccountInvitation = true });
                email.MailItem.Display(false);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Send invite button event handler", ex);
            }
        }

        public bool btnSendInvite_Visible()
        {
            lock (_serverPolicy)
            {
                return _serverPolicy.Settings.AccountInvitesEnabled;
            }
        }

        public bool btnSendInvite_GetEnabled()
        {
            return !_addinState.IsDisabled();
        }

        public void btnHelpGuide_Click()
        {
            HelpGuide.LaunchHelpGuide(HelpGuide.ARTICLE.INDEX_PAGE);
        }

        public void btnKnowledgebase_Click()
        {
            HelpGuide.LaunchKnowledgebase();
        }

        public void btnGeneralConfiguration_Click()
        {
            try
            {
                new GeneralConfiguration().ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log.Error("General configuration button event handler", ex);
            }
        }

        public void btnAbout_Click()
        {
            _frmAboutBox.ShowDialog();
        }

        /// <summary>
        /// Shows the developer tools when hidden and hides them when shown.
        /// </summary>
        public void btnDeveloperTools_Click()
        {
            if (_frmDeveloperTools.Visible)
            {
                _frmDeveloperTools.Hide();
            }
            else
            {
                _frmDeveloperTools.Show();
            }
        }

        /// <summary>
        /// The user's close only hides the form, so the same instance and its settings are shown
        /// again by the button.
        /// </summary>
        public void frmDeveloperTools_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                _frmDeveloperTools.Hide();
            }
        }
        #endregion

        #region private instance methods
        /// <summary>
        /// The invitation in Outlook's UI language, else in the policy's default language, else the
        /// first one; null when the policy holds none. Cultures match whether written "en-US" or
        /// "en_US".
        /// </summary>
        private SampleInvitation GetSampleInvitation()
        {
            SampleInvitation[] invitations;
            string defaultLanguage;

            lock (_serverPolicy)
            {
                invitations = _serverPolicy.Settings.SampleInvitations;
                defaultLanguage = _serverPolicy.Settings.DefaultLanguage;
            }

            if (invitations == null || invitations.Length == 0)
            {
                return null;
            }

            int lcid = _application.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI);
            Func<string, string> key = pCulture => (pCulture ?? string.Empty).Replace('_', '-').ToLowerInvariant();

            return invitations.FirstOrDefault(i => key(i.Culture) == key(new CultureInfo(lcid).Name))
                   ?? invitations.FirstOrDefault(i => key(i.Culture) == key(defaultLanguage))
                   ?? invitations[0];
        }
        #endregion
    }
}
