/*
 * Lets the user edit the server, login and log-folder settings, test them against the server, and
 * save them. On load the form copies values from the shared AddinSettings instance into the
 * controls, passing the stored username and password through Encryption.Unprotect. OK validates
 * the fields, writes them back through Encryption.Protect under a lock on that same instance,
 * persists them, raises the static SettingsChanged event and starts a background connect. Test
 * Connection runs a version check and a connect on a BackgroundWorker while a modal dialog is
 * shown, then reports the outcome in a message box. The login type combo's index decides which
 * credential panel is visible and which fields the validators require.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SharedAddin.Entity;
using SharedAddin.GUI.Controls;
using SharedAddin.Log;
using SharedAddin.Resources.GUI;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Util;
using GeneralConfigurationResource = SharedAddin.Resources.GUI.Forms.GeneralConfiguration;

#endregion

namespace SharedAddin.GUI.Forms
{
    /// <summary>
    ///     This form provides settings to configure how the application is to behave.
    /// </summary>
    public class GeneralConfiguration : Form
    {
        /// <summary>
        /// Lets ConnectToServer be started with BeginInvoke, so the connect after saving does not
        /// block the closing form.
        /// </summary>
        private delegate void ConnectToServerAsync();
        public delegate void SettingsChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Static, so subscribers are notified by any instance of this form and stay referenced by
        /// the event until they unsubscribe.
        /// </summary>
        public static event SettingsChangedEventHandler SettingsChanged;
        /// <summary>
        /// Builds the password-reset link by putting the https scheme in front of the host endpoint
        /// that GetCommunicationExceptionResult assembles from host and port.
        /// </summary>
        const string RESET_PASSWORD_URL_FORMAT_SPECIFIER = "https://{0}";
        private readonly ConnectToServerAsync _connectToServerAsync;
        /// <summary>
        /// One dialog is created per form and reused for every connection test; PerformAsyncTest
        /// shows it modally and HideTestingConnectionDialog hides it again.
        /// </summary>
        private readonly MessageBoxCancel _testingConnectionDialog;
        /// <summary>
        /// The load, save and test code each lock on this instance before touching its properties,
        /// so the values are read or written as a group.
        /// </summary>
        private readonly AddinSettings _addinSettings;

        /// <summary>
        /// Owns the ErrorProvider, which Dispose releases through it.
        /// </summary>
        private IContainer components;
        private FolderBrowserDialog folderBrowserDialogLogFileLocation;
        private ErrorProvider errorProvider;
        private Panel pnlBottomA;
        private Button btnOK;
        private GroupBox gbLoggingConfiguration;
        private Button btnBrowse;
        private TextBox tbLogFileLocation;
        private Label lbLogFileLocation;
        private Button btnCancel;
        private Panel pnlTopA;
        private GroupBox gbLoginConfig;
        private Panel pnlBottomB;
        private Button btnTestConnection;
        private Panel panelTopB;
        private Label lblPort;
        private NumericUpDown spPort;
        private TextBox tbServerHost;
        private Label lbServerHost;
        private ComboBox cmbLoginType;
        private Label lblLoginType;
        private Panel pnlWindowsAuth;
        private TextBox tbServicePrincipalName;
        private Label lblServicePrincipalName;
        private Panel pnlManualAuth;
        private TextBox tbPassword;
        private TextBox tbUsername;
        private Label lblUsername;
        private Label lblPassword;
        private Panel pnlPrimaryButtons;

        /// <summary>
        ///     Constructor. Creates an instance of the GeneralConfiguration class.
        /// </summary>
        public GeneralConfiguration()
        {
            // The delegate is bound here, but ConnectToServer only runs when btnOK_Click calls
            // BeginInvoke after a successful save.
            _connectToServerAsync = new ConnectToServerAsync(ConnectToServer);
            _testingConnectionDialog = new MessageBoxCancel();
            _addinSettings = AddinSettings.Instance;

            // Has to run before the centering below, because the group boxes, panels and their
            // parents only exist after InitializeComponent.
            UIUtils.SetUICultureBeforeExecute(() => InitializeComponent());

            // Centers horizontally in the parent: for a parent 500 wide and a box 400 wide, Left
            // becomes (500 - 400) / 2 = 50.
            gbLoginConfig.Left = (gbLoginConfig.Parent.Width - gbLoginConfig.Width)/2;
            gbLoggingConfiguration.Left = (gbLoggingConfiguration.Parent.Width - gbLoggingConfiguration.Width)/2;
            pnlPrimaryButtons.Left = (pnlPrimaryButtons.Parent.Width - pnlPrimaryButtons.Width)/2;
        }

        #region Event Delegation

        /// <summary>
        /// Called with null arguments by btnOK_Click, so handlers must not rely on the EventArgs.
        /// </summary>
        protected virtual void OnSettingsChanged(EventArgs e)
        {
            // A static event with no subscribers is null; invoking it then would throw.
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }

        #endregion

        #region Events

        private void GeneralConfiguration_Load(object sender, EventArgs e)
        {
            // Removes error icons left over from an earlier validation before the fields are
            // refilled.
            errorProvider.SetError(tbUsername, string.Empty);
            errorProvider.SetError(tbPassword, string.Empty);
            errorProvider.SetError(tbServerHost, string.Empty);
            errorProvider.SetError(tbLogFileLocation, string.Empty);
            errorProvider.SetError(tbServicePrincipalName, string.Empty);
            // Every saved value is read inside one lock so the form never mixes fields from before
            // and after a concurrent save.
            lock(_addinSettings){
                tbServerHost.Text = _addinSettings.Host;
                spPort.Value = _addinSettings.Port;
                // Setting the index from its initial -1 fires cmbLoginType_SelectedIndexChanged,
                // which shows the matching credential panel. The cast relies on combo item 0 being
                // Windows login and item 1 manual login, matching the LOGIN_TYPE values.
                cmbLoginType.SelectedIndex = (int) _addinSettings.LoginType;
                tbServicePrincipalName.Text = _addinSettings.ServicePrincipalName;

                tbLogFileLocation.Text = _addinSettings.LogFileLocation;

                // Credentials are stored protected and turned back into plain text only for
                // editing; btnOK_Click protects them again before saving.
                tbUsername.Text = Encryption.Unprotect(_addinSettings.Username);
                tbPassword.Text = Encryption.Unprotect(_addinSettings.Password);
            }
        }

        /// <summary>
        /// Opens the folder picker, starting at the current folder when it exists; the picked
        /// folder replaces the text box contents only if the user confirms.
        /// </summary>
        private void btnBrowse_Click(object pSender, EventArgs pEventArgs)
        {
            string path = tbLogFileLocation.Text;
            try
            {
                // A blank or missing path leaves the picker at its default start; a failure while
                // checking is logged and the picker still opens.
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    folderBrowserDialogLogFileLocation.SelectedPath = path;
                }
            }
            catch (Exception err)
            {
                Logger.Log.Error("Preselecting log file location for browse dialog", err);
            }

            DialogResult result = folderBrowserDialogLogFileLocation.ShowDialog();
            if (result == DialogResult.OK)
            {
                tbLogFileLocation.Text = folderBrowserDialogLogFileLocation.SelectedPath;
            }
        }

        /// <summary>
        /// Index 0 shows the service principal name panel and index 1 the username and password
        /// panel. The hidden panel's error icons are cleared because its validators pass for the
        /// other login type.
        /// </summary>
        private void cmbLoginType_SelectedIndexChanged(object pSender, EventArgs pEventArgs)
        {
            if (cmbLoginType.SelectedIndex == 0)
            {
                // Windows Authentication selected
                pnlWindowsAuth.Visible = true;
                pnlManualAuth.Visible = false;

                errorProvider.SetError(tbUsername, string.Empty);
                errorProvider.SetError(tbPassword, string.Empty);
            }
            else
            {
                // Manual Authentication selected.
                pnlManualAuth.Visible = true;
                pnlWindowsAuth.Visible = false;
                
                errorProvider.SetError(tbServicePrincipalName, string.Empty);
            }
        }

        /// <summary>
        /// Saves only if every validating child passes and then the log folder passes. The
        /// &amp;&amp; means the log folder, and its folder and file creation, is only tried once
        /// the other fields are valid.
        /// </summary>
        private void btnOK_Click(object pSender, EventArgs pEventArgs)
        {
            // tbLogFileLocation has CausesValidation set to false, so ValidateChildren skips it
            // and ValidateLogFileLocation checks it by hand.
            if (ValidateChildren() && ValidateLogFileLocation())
            {
                // All fields are written and persisted under one lock, so readers that also lock
                // see either the old set or the new one.
                lock(_addinSettings){
                    _addinSettings.Host = tbServerHost.Text;
                    _addinSettings.Port = (int) spPort.Value;
                    _addinSettings.LoginType = (LOGIN_TYPE) cmbLoginType.SelectedIndex;
                    _addinSettings.ServicePrincipalName = tbServicePrincipalName.Text;

                    _addinSettings.LogFileLocation = tbLogFileLocation.Text;

                    _addinSettings.Username = Encryption.Protect(tbUsername.Text);
                    _addinSettings.Password = Encryption.Protect(tbPassword.Text);
                    // Writes the updated settings out; until this call the changes live only in
                    // the in-memory instance.
                    _addinSettings.SaveRegistryDestinedSettings();
                }

                // The logger is pointed at the new folder before SettingsChanged is raised and
                // before the background connect starts.
                Logger.SetLogFileLocation(tbLogFileLocation.Text);
                OnSettingsChanged(null);
                // Fire-and-forget: the connect uses a parameterless ServiceMethodInvoker, and its
                // result is dropped.
                _connectToServerAsync.BeginInvoke(null, null);
                Close();
            }
        }

        /// <summary>
        /// Tests the values now on screen, not the saved ones, except that a changed service
        /// principal name must be saved first.
        /// </summary>
        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            if (ValidateChildren())
            {
                LOGIN_TYPE loginType = (LOGIN_TYPE) cmbLoginType.SelectedIndex;
                string servicePrincipalName = tbServicePrincipalName.Text;
                string savedServicePrincipalName;

                string username = tbUsername.Text;
                string password = tbPassword.Text;

                string host = tbServerHost.Text;
                int port = (int) spPort.Value;
                lock(_addinSettings){
                    savedServicePrincipalName = _addinSettings.ServicePrincipalName;
                }
                // With Windows login, a name that differs from the saved one stops the test with a
                // message instead of testing the unsaved value.
                if (loginType == LOGIN_TYPE.WINDOWS && !servicePrincipalName.Equals(savedServicePrincipalName))
                {
                    OutlookMessageBox.ShowModal(this, GeneralConfigurationResource.SPNChangedMessage,
                                                GeneralConfigurationResource.SPNChangedCaption,
                                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // A host and port that fail ServiceMethodInvoker.TestServerHost are reported as
                // malformed, and no background work is started.
                if (!ServiceMethodInvoker.TestServerHost(host, port))
                {
                    OutlookMessageBox.ShowModal(this, GeneralConfigurationResource.ConnectionTestHostMalformed,
                                                GeneralConfigurationResource.ConnectionTestCaption,
                                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                PerformAsyncTest(host, port, username, password, loginType);
            }
        }

        #region Test Connection Helper Methods

        /// <summary>
        /// Immutable bundle of the values under test, handed to the worker thread as its argument
        /// so it never reads the form's controls.
        /// </summary>
        private class ConnectionTestParams
        {
            public string Host { get; private set; }
            public int Port { get; private set; }
            public string Username { get; private set; }
            public string Password { get; private set; }
            public LOGIN_TYPE LoginType { get; private set; }

            public ConnectionTestParams(string pHost, int pPort, string pUsername, string pPassword,
                                        LOGIN_TYPE pLoginType)
            {
                Host = pHost;
                Port = pPort;
                Username = pUsername;
                Password = pPassword;
                LoginType = pLoginType;
            }
        }

        /// <summary>
        /// Carries the server's answer back to the UI thread together with the values that produced
        /// it.
        /// </summary>
        private class ConnectionTestResult
        {
            public ServiceResult ServiceResult { get; private set; }
            public ConnectionTestParams Settings { get; private set; }

            public ConnectionTestResult(ServiceResult pServiceResult, string pHost, int pPort, string pUsername,
                                        string pPassword, LOGIN_TYPE pLoginType)
            {
                ServiceResult = pServiceResult;
                Settings = new ConnectionTestParams(pHost, pPort, pUsername, pPassword, pLoginType);
            }
        }

        /// <summary>
        /// Runs on a worker thread. An exception is logged and swallowed, which leaves the Result
        /// unset.
        /// </summary>
        private void backgroundWorker_DoWork(object pSender, DoWorkEventArgs pEventArgs)
        {
            try
            {
                TestConnectionSettings(pSender, pEventArgs);
            }
            catch (Exception err)
            {
                Logger.Log.Info("Testing connection settings", err);
            }
        }

        /// <summary>
        /// Runs on the thread that created the worker, here the UI thread, so it may touch
        /// controls. A cancelled test shows nothing; any failure reading the result, such as a
        /// Result left unset by DoWork, is logged.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object pSender, RunWorkerCompletedEventArgs pEventArgs)
        {
            try
            {
                if (!pEventArgs.Cancelled)
                {
                    var result = pEventArgs.Result as ConnectionTestResult;
                    DisplayTestConnectionResults(result.Settings.Host, result.Settings.Port, result.Settings.LoginType, result.ServiceResult);
                }
            }
            catch (Exception err)
            {
                Logger.Log.Info("Evaluating test connection result", err);
            }
        }

        private void btnCancel_Click(object pSender, EventArgs pEventArgs)
        {
            Close();
        }

        /// <summary>
        /// The worker is started before the dialog opens, and ShowDialog blocks here until the
        /// dialog is closed or hidden. CancelAsync only raises a flag that TestConnectionSettings
        /// reads after its server calls finish; it does not interrupt them.
        /// </summary>
        private void PerformAsyncTest(string pHost, int pPort, string pUsername, string pPassword,
                                      LOGIN_TYPE pLoginType)
        {
            var connection = new ConnectionTestParams(pHost, pPort, pUsername, pPassword, pLoginType);
            var backgroundWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync(connection);

            _testingConnectionDialog.SetCaption(GeneralConfigurationResource.TestConnectionDialogCaption);
            _testingConnectionDialog.SetMessage(GeneralConfigurationResource.TestConnectionDialogDefaultMessage);

            DialogResult result = _testingConnectionDialog.ShowDialog(this);
            if (result == DialogResult.Cancel)
            {
                backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Builds the message in stages: the exception text, or the display status in brackets when
        /// the text is empty; success text if the result is OK; otherwise a more precise login
        /// message for communication exceptions; then any failure is wrapped in
        /// ConnectionTestFailed. Example: empty exception text with status S gives "(S)", which is
        /// then placed into the failure format.
        /// </summary>
        private void DisplayTestConnectionResults(string pHost, int pPort, LOGIN_TYPE pLoginType,
                                                  ServiceResult pServiceResult)
        {
            string exceptionMessageAndStatus = string.Empty;
            if (pServiceResult.ExceptionMessage != string.Empty)
            {
                exceptionMessageAndStatus = pServiceResult.ExceptionMessage;
            }
            else
            {
                exceptionMessageAndStatus = string.Format("({0})", pServiceResult.GetDisplayStatus());
            }

            if (ServiceResult.WebServiceResultOk(pServiceResult))
            {
                exceptionMessageAndStatus = GeneralConfigurationResource.ConnectionTestSucceeded;
            }
            else if (pServiceResult.Result == SERVICE_RESULT.COMMUNICATION_EXCEPTION &&
                     pServiceResult.Result != null)
            {
                // Overwrites the message only for the five login states it knows; for any other
                // state the text from above is kept.
                GetCommunicationExceptionResult(pHost, pPort, pLoginType, pServiceResult,
                                                ref exceptionMessageAndStatus);
            }

            if (!ServiceResult.WebServiceResultOk(pServiceResult))
            {
                exceptionMessageAndStatus = string.Format(GeneralConfigurationResource.ConnectionTestFailed,
                                                          exceptionMessageAndStatus);
            }

            // The testing dialog is hidden before the result box opens, so the two modal windows
            // do not overlap.
            HideTestingConnectionDialog();
            OutlookMessageBox.ShowModal(this, exceptionMessageAndStatus,
                                        GeneralConfigurationResource.TestConnectionDialogCaption,
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            HideTestingConnectionDialog();
        }

        /// <summary>
        /// Maps the server's unauthorized state to a user-facing message. Expired credentials with
        /// manual login also get a password-reset address built from the tested host and port.
        /// </summary>
        private void GetCommunicationExceptionResult(String pHost, int pPort, LOGIN_TYPE pLoginType,
                                                     ServiceResult pServiceResult, ref string pMessage)
        {
            if (pServiceResult.UnauthorizedState == UNAUTHORIZED_STATE.CREDENTIALS_EXPIRED &&
                pServiceResult.UnauthorizedState != null)
            {
                if (pLoginType == LOGIN_TYPE.MANUAL)
                {
                    String hostEndPoint = Util.Uri.Combine(pHost, pPort);
                    String passwordResetUrl = string.Format(RESET_PASSWORD_URL_FORMAT_SPECIFIER, hostEndPoint);
                    pMessage = string.Format(GeneralConfigurationResource.PasswordMustBeChanged, passwordResetUrl);
                }
                else
                {
                    pMessage = GeneralConfigurationResource.CredentialsExpired;
                }
            }
            else if (pServiceResult.UnauthorizedState == UNAUTHORIZED_STATE.BAD_CREDENTIALS &&
                     pServiceResult.UnauthorizedState != null)
            {
                pMessage = GeneralConfigurationResource.BadCredentials;
            }
            else if (pServiceResult.UnauthorizedState == UNAUTHORIZED_STATE.ACCOUNT_DISABLED &&
                     pServiceResult.UnauthorizedState != null)
            {
                pMessage = GeneralConfigurationResource.AccountDisabled;
            }
            else if (pServiceResult.UnauthorizedState == UNAUTHORIZED_STATE.ACCOUNT_LOCKED &&
                     pServiceResult.UnauthorizedState != null)
            {
                pMessage = GeneralConfigurationResource.AccountLocked;
            }
            else if (pServiceResult.UnauthorizedState == UNAUTHORIZED_STATE.CREDENTIALS_NOT_PROVIDED &&
                     pServiceResult.UnauthorizedState != null)
            {
                pMessage = GeneralConfigurationResource.CredentialsNotProvided;
            }
        }

        #endregion

        /// <summary>
        /// Runs on the worker thread. The version check always runs first, and connect is only
        /// tried when there is no version mismatch, so on a mismatch the version check's result is
        /// the one reported.
        /// </summary>
        private void TestConnectionSettings(object pSender, DoWorkEventArgs pEventArgs)
        {
            var backgroundWorker = pSender as BackgroundWorker;
            var connection = (ConnectionTestParams)pEventArgs.Argument;

            ServiceResult serviceResult;
            var serviceMethodInvoker = new ServiceMethodInvoker(connection.Host, connection.Port,
                                                                connection.LoginType, connection.Username,
                                                                connection.Password);
            serviceResult = serviceMethodInvoker.InvokeMethod(serviceMethodInvoker.CheckVersionDelegate, null);
            if (!serviceResult.IsVersionMismatch())
            {
                serviceResult = serviceMethodInvoker.InvokeMethod(serviceMethodInvoker.ConnectDelegate, null);
            }

            serviceMethodInvoker.Dispose();
            // Cancellation is checked only after both calls have returned; when it is set, the
            // completed handler skips showing the result.
            if (backgroundWorker.CancellationPending)
            {
                pEventArgs.Cancel = true;
            }

            // The result is assigned even when cancelled, but the completed handler reads it only
            // when the run was not cancelled.
            pEventArgs.Result = new ConnectionTestResult(serviceResult, connection.Host, connection.Port,
                                                         connection.Username,
                                                         connection.Password, connection.LoginType);
        }

        /// <summary>
        /// Can be called from any thread: when called off the dialog's thread it calls itself again
        /// through Invoke and then returns, so Hide always runs on the dialog's own thread.
        /// </summary>
        private void HideTestingConnectionDialog()
        {
            if(_testingConnectionDialog.Visible)
            {
                if (_testingConnectionDialog.InvokeRequired)
                {
                    _testingConnectionDialog.Invoke(new MethodInvoker(HideTestingConnectionDialog));
                    return;
                }
                _testingConnectionDialog.Hide();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread after a save. It does the same version check, then connect,
        /// as a test, but its outcome is not shown.
        /// </summary>
        private void ConnectToServer()
        {
            var serviceMethodInvoker = new ServiceMethodInvoker();
            ServiceResult serviceResult = serviceMethodInvoker.InvokeMethod(serviceMethodInvoker.CheckVersionDelegate,
                                                                            null);
            if (!serviceResult.IsVersionMismatch())
            {
                serviceMethodInvoker.InvokeMethod(serviceMethodInvoker.ConnectDelegate, null);
            }
            serviceMethodInvoker.Dispose();

        }

        /// <summary>
        /// Triggered by ValidateChildren and, because AutoValidate allows focus change, when focus
        /// leaves the box; an empty host sets e.Cancel so ValidateChildren returns false.
        /// </summary>
        private void tbServerHost_Validating(object sender, CancelEventArgs e)
        {
            if (tbServerHost.Text.Length == 0)
            {
                errorProvider.SetError(tbServerHost, GeneralConfigurationResource.ValidatonErrorHostNotProvided);
                e.Cancel = true;
            }
            else
            {
                errorProvider.SetError(tbServerHost, string.Empty);
                e.Cancel = false;
            }
        }

        private void tbServicePrincipalName_Validating(object sender, CancelEventArgs e)
        {
            // Required only when index 0, Windows login, is selected; with manual login an empty
            // value passes.
            if (tbServicePrincipalName.Text.Length == 0 && cmbLoginType.SelectedIndex == 0)
            {
                errorProvider.SetError(tbServicePrincipalName,
                                       GeneralConfigurationResource.ValidationServicePrincipalNameNotProvided);
                e.Cancel = true;
            }
            else
            {
                errorProvider.SetError(tbServicePrincipalName, string.Empty);
                e.Cancel = false;
            }
        }

        private void tbUsername_Validating(object sender, CancelEventArgs e)
        {
            // Required only when index 1, manual login, is selected.
            if (tbUsername.Text.Length == 0 && cmbLoginType.SelectedIndex == 1)
            {
                errorProvider.SetError(tbUsername, GeneralConfigurationResource.ValidationErrorUsernameNotProvided);
                e.Cancel = true;
            }
            else
            {
                errorProvider.SetError(tbUsername, string.Empty);
                e.Cancel = false;
            }
        }

        private void tbPassword_Validating(object sender, CancelEventArgs e)
        {
            // Required only when index 1, manual login, is selected.
            if (tbPassword.Text.Length == 0 && cmbLoginType.SelectedIndex == 1 )
            {
                errorProvider.SetError(tbPassword, GeneralConfigurationResource.ValidationErrorPasswordNotProvided);
                e.Cancel = true;
            }
            else
            {
                errorProvider.SetError(tbPassword, string.Empty);
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Validates the log folder by using it: a missing folder is created, and so is an empty
        /// log file of fixed name inside it. Either side effect stays on disk even if saving later
        /// fails. Returns false on an empty path or when any file-system call throws.
        /// </summary>
        private bool ValidateLogFileLocation()
        {
            try
            {
                if (tbLogFileLocation.Text.Length == 0)
                {
                    errorProvider.SetError(tbLogFileLocation,
                                           GeneralConfigurationResource.ValidationErrorLogFileLocationNotProvided);
                    return false;
                }
                else
                {
                    String logFilePath = Path.Combine(tbLogFileLocation.Text, "MailExpressOutlookAddin.log");
                    if (!Directory.Exists(tbLogFileLocation.Text))
                    {
                        Directory.CreateDirectory(tbLogFileLocation.Text);
                    }
                    if (!File.Exists(logFilePath))
                    {
                        FileStream file = File.Create(logFilePath);
                        file.Close();
                    }
                    errorProvider.SetError(tbLogFileLocation, string.Empty);
                    return true;
                }
            }
            catch (UnauthorizedAccessException err)
            {
                errorProvider.SetError(tbLogFileLocation,
                                       GeneralConfigurationResource.ValidationErrorUnauthorizedAccessLogFileLocation);
                Logger.Log.Error("Unable to use specified log file path", err);
            }
            catch (Exception err)
            {
                errorProvider.SetError(tbLogFileLocation,
                                       GeneralConfigurationResource.ValidationErrorInvalidLogFileLocation);
                Logger.Log.Error("Unable to use specified log file path", err);
            }
            return false;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposing the components container also disposes the ErrorProvider registered with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Most sizes, positions and texts come from the form's resources through ApplyResources.
        /// The combo's two items are added in the order that the index checks elsewhere depend on.
        /// The port spinner is limited to 1 through 65535. OK and Cancel are the form's accept and
        /// cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(GeneralConfiguration));
            folderBrowserDialogLogFileLocation = new FolderBrowserDialog();
            errorProvider = new ErrorProvider(components);
            tbLogFileLocation = new TextBox();
            tbServerHost = new TextBox();
            pnlBottomA = new Panel();
            pnlPrimaryButtons = new Panel();
            btnCancel = new Button();
            btnOK = new Button();
            gbLoggingConfiguration = new GroupBox();
            btnBrowse = new Button();
            lbLogFileLocation = new Label();
            gbLoginConfig = new GroupBox();
            pnlBottomB = new Panel();
            btnTestConnection = new Button();
            panelTopB = new Panel();
            lblPort = new Label();
            spPort = new NumericUpDown();
            lbServerHost = new Label();
            cmbLoginType = new ComboBox();
            lblLoginType = new Label();
            pnlWindowsAuth = new Panel();
            tbServicePrincipalName = new TextBox();
            lblServicePrincipalName = new Label();
            pnlManualAuth = new Panel();
            tbPassword = new TextBox();
            tbUsername = new TextBox();
            lblUsername = new Label();
            lblPassword = new Label();
            pnlTopA = new Panel();
            ((ISupportInitialize) errorProvider).BeginInit();
            pnlBottomA.SuspendLayout();
            pnlPrimaryButtons.SuspendLayout();
            gbLoggingConfiguration.SuspendLayout();
            gbLoginConfig.SuspendLayout();
            pnlBottomB.SuspendLayout();
            panelTopB.SuspendLayout();
            ((ISupportInitialize) spPort).BeginInit();
            pnlWindowsAuth.SuspendLayout();
            pnlManualAuth.SuspendLayout();
            pnlTopA.SuspendLayout();
            SuspendLayout();
            // 
            // folderBrowserDialogLogFileLocation
            // 
            resources.ApplyResources(folderBrowserDialogLogFileLocation, "folderBrowserDialogLogFileLocation");
            folderBrowserDialogLogFileLocation.ShowNewFolderButton = false;
            // 
            // errorProvider
            // 
            errorProvider.ContainerControl = this;
            resources.ApplyResources(errorProvider, "errorProvider");
            // 
            // tbLogFileLocation
            // 
            tbLogFileLocation.AccessibleDescription = null;
            tbLogFileLocation.AccessibleName = null;
            resources.ApplyResources(tbLogFileLocation, "tbLogFileLocation");
            tbLogFileLocation.BackgroundImage = null;
            tbLogFileLocation.CausesValidation = false;
            errorProvider.SetError(tbLogFileLocation, resources.GetString("tbLogFileLocation.Error"));
            tbLogFileLocation.Font = null;
            errorProvider.SetIconAlignment(tbLogFileLocation, (ErrorIconAlignment) resources.GetObject("tbLogFileLocation.IconAlignment"));
            errorProvider.SetIconPadding(tbLogFileLocation, (int) resources.GetObject("tbLogFileLocation.IconPadding"));
            tbLogFileLocation.Name = "tbLogFileLocation";
            // 
            // tbServerHost
            // 
            tbServerHost.AccessibleDescription = null;
            tbServerHost.AccessibleName = null;
            resources.ApplyResources(tbServerHost, "tbServerHost");
            tbServerHost.BackgroundImage = null;
            errorProvider.SetError(tbServerHost, resources.GetString("tbServerHost.Error"));
            tbServerHost.Font = null;
            errorProvider.SetIconAlignment(tbServerHost, (ErrorIconAlignment) resources.GetObject("tbServerHost.IconAlignment"));
            errorProvider.SetIconPadding(tbServerHost, (int) resources.GetObject("tbServerHost.IconPadding"));
            tbServerHost.Name = "tbServerHost";
            tbServerHost.Validating += tbServerHost_Validating;
            // 
            // pnlBottomA
            // 
            pnlBottomA.AccessibleDescription = null;
            pnlBottomA.AccessibleName = null;
            resources.ApplyResources(pnlBottomA, "pnlBottomA");
            pnlBottomA.BackgroundImage = null;
            pnlBottomA.Controls.Add(pnlPrimaryButtons);
            pnlBottomA.Controls.Add(gbLoggingConfiguration);
            errorProvider.SetError(pnlBottomA, resources.GetString("pnlBottomA.Error"));
            pnlBottomA.Font = null;
            errorProvider.SetIconAlignment(pnlBottomA, (ErrorIconAlignment) resources.GetObject("pnlBottomA.IconAlignment"));
            errorProvider.SetIconPadding(pnlBottomA, (int) resources.GetObject("pnlBottomA.IconPadding"));
            pnlBottomA.MinimumSize = new Size(0, 125);
            pnlBottomA.Name = "pnlBottomA";
            // 
            // pnlPrimaryButtons
            // 
            pnlPrimaryButtons.AccessibleDescription = null;
            pnlPrimaryButtons.AccessibleName = null;
            resources.ApplyResources(pnlPrimaryButtons, "pnlPrimaryButtons");
            pnlPrimaryButtons.BackgroundImage = null;
            pnlPrimaryButtons.Controls.Add(btnCancel);
            pnlPrimaryButtons.Controls.Add(btnOK);
            errorProvider.SetError(pnlPrimaryButtons, resources.GetString("pnlPrimaryButtons.Error"));
            pnlPrimaryButtons.Font = null;
            errorProvider.SetIconAlignment(pnlPrimaryButtons, (ErrorIconAlignment) resources.GetObject("pnlPrimaryButtons.IconAlignment"));
            errorProvider.SetIconPadding(pnlPrimaryButtons, (int) resources.GetObject("pnlPrimaryButtons.IconPadding"));
            pnlPrimaryButtons.Name = "pnlPrimaryButtons";
            // 
            // btnCancel
            // 
            btnCancel.AccessibleDescription = null;
            btnCancel.AccessibleName = null;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.BackgroundImage = null;
            btnCancel.DialogResult = DialogResult.Cancel;
            errorProvider.SetError(btnCancel, resources.GetString("btnCancel.Error"));
            btnCancel.Font = null;
            errorProvider.SetIconAlignment(btnCancel, (ErrorIconAlignment) resources.GetObject("btnCancel.IconAlignment"));
            errorProvider.SetIconPadding(btnCancel, (int) resources.GetObject("btnCancel.IconPadding"));
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // btnOK
            // 
            btnOK.AccessibleDescription = null;
            btnOK.AccessibleName = null;
            resources.ApplyResources(btnOK, "btnOK");
            btnOK.BackgroundImage = null;
            errorProvider.SetError(btnOK, resources.GetString("btnOK.Error"));
            btnOK.Font = null;
            errorProvider.SetIconAlignment(btnOK, (ErrorIconAlignment) resources.GetObject("btnOK.IconAlignment"));
            errorProvider.SetIconPadding(btnOK, (int) resources.GetObject("btnOK.IconPadding"));
            btnOK.Name = "btnOK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // gbLoggingConfiguration
            // 
            gbLoggingConfiguration.AccessibleDescription = null;
            gbLoggingConfiguration.AccessibleName = null;
            resources.ApplyResources(gbLoggingConfiguration, "gbLoggingConfiguration");
            gbLoggingConfiguration.BackgroundImage = null;
            gbLoggingConfiguration.Controls.Add(btnBrowse);
            gbLoggingConfiguration.Controls.Add(tbLogFileLocation);
            gbLoggingConfiguration.Controls.Add(lbLogFileLocation);
            errorProvider.SetError(gbLoggingConfiguration, resources.GetString("gbLoggingConfiguration.Error"));
            gbLoggingConfiguration.Font = null;
            errorProvider.SetIconAlignment(gbLoggingConfiguration, (ErrorIconAlignment) resources.GetObject("gbLoggingConfiguration.IconAlignment"));
            errorProvider.SetIconPadding(gbLoggingConfiguration, (int) resources.GetObject("gbLoggingConfiguration.IconPadding"));
            gbLoggingConfiguration.Name = "gbLoggingConfiguration";
            gbLoggingConfiguration.TabStop = false;
            gbLoggingConfiguration.Tag = "";
            // 
            // btnBrowse
            // 
            btnBrowse.AccessibleDescription = null;
            btnBrowse.AccessibleName = null;
            resources.ApplyResources(btnBrowse, "btnBrowse");
            btnBrowse.BackgroundImage = null;
            errorProvider.SetError(btnBrowse, resources.GetString("btnBrowse.Error"));
            btnBrowse.Font = null;
            errorProvider.SetIconAlignment(btnBrowse, (ErrorIconAlignment) resources.GetObject("btnBrowse.IconAlignment"));
            errorProvider.SetIconPadding(btnBrowse, (int) resources.GetObject("btnBrowse.IconPadding"));
            btnBrowse.Name = "btnBrowse";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // lbLogFileLocation
            // 
            lbLogFileLocation.AccessibleDescription = null;
            lbLogFileLocation.AccessibleName = null;
            resources.ApplyResources(lbLogFileLocation, "lbLogFileLocation");
            errorProvider.SetError(lbLogFileLocation, resources.GetString("lbLogFileLocation.Error"));
            lbLogFileLocation.Font = null;
            errorProvider.SetIconAlignment(lbLogFileLocation, (ErrorIconAlignment) resources.GetObject("lbLogFileLocation.IconAlignment"));
            errorProvider.SetIconPadding(lbLogFileLocation, (int) resources.GetObject("lbLogFileLocation.IconPadding"));
            lbLogFileLocation.Name = "lbLogFileLocation";
            // 
            // gbLoginConfig
            // 
            gbLoginConfig.AccessibleDescription = null;
            gbLoginConfig.AccessibleName = null;
            resources.ApplyResources(gbLoginConfig, "gbLoginConfig");
            gbLoginConfig.BackgroundImage = null;
            gbLoginConfig.Controls.Add(pnlBottomB);
            gbLoginConfig.Controls.Add(panelTopB);
            errorProvider.SetError(gbLoginConfig, resources.GetString("gbLoginConfig.Error"));
            gbLoginConfig.Font = null;
            errorProvider.SetIconAlignment(gbLoginConfig, (ErrorIconAlignment) resources.GetObject("gbLoginConfig.IconAlignment"));
            errorProvider.SetIconPadding(gbLoginConfig, (int) resources.GetObject("gbLoginConfig.IconPadding"));
            gbLoginConfig.MinimumSize = new Size(400, 0);
            gbLoginConfig.Name = "gbLoginConfig";
            gbLoginConfig.TabStop = false;
            // 
            // pnlBottomB
            // 
            pnlBottomB.AccessibleDescription = null;
            pnlBottomB.AccessibleName = null;
            resources.ApplyResources(pnlBottomB, "pnlBottomB");
            pnlBottomB.BackgroundImage = null;
            pnlBottomB.Controls.Add(btnTestConnection);
            errorProvider.SetError(pnlBottomB, resources.GetString("pnlBottomB.Error"));
            pnlBottomB.Font = null;
            errorProvider.SetIconAlignment(pnlBottomB, (ErrorIconAlignment) resources.GetObject("pnlBottomB.IconAlignment"));
            errorProvider.SetIconPadding(pnlBottomB, (int) resources.GetObject("pnlBottomB.IconPadding"));
            pnlBottomB.MinimumSize = new Size(0, 43);
            pnlBottomB.Name = "pnlBottomB";
            // 
            // btnTestConnection
            // 
            btnTestConnection.AccessibleDescription = null;
            btnTestConnection.AccessibleName = null;
            resources.ApplyResources(btnTestConnection, "btnTestConnection");
            btnTestConnection.BackgroundImage = null;
            errorProvider.SetError(btnTestConnection, resources.GetString("btnTestConnection.Error"));
            btnTestConnection.Font = null;
            errorProvider.SetIconAlignment(btnTestConnection, (ErrorIconAlignment) resources.GetObject("btnTestConnection.IconAlignment"));
            errorProvider.SetIconPadding(btnTestConnection, (int) resources.GetObject("btnTestConnection.IconPadding"));
            btnTestConnection.Name = "btnTestConnection";
            btnTestConnection.UseVisualStyleBackColor = true;
            btnTestConnection.Click += btnTestConnection_Click;
            // 
            // panelTopB
            // 
            panelTopB.AccessibleDescription = null;
            panelTopB.AccessibleName = null;
            resources.ApplyResources(panelTopB, "panelTopB");
            panelTopB.BackgroundImage = null;
            panelTopB.Controls.Add(lblPort);
            panelTopB.Controls.Add(spPort);
            panelTopB.Controls.Add(tbServerHost);
            panelTopB.Controls.Add(lbServerHost);
            panelTopB.Controls.Add(cmbLoginType);
            panelTopB.Controls.Add(lblLoginType);
            panelTopB.Controls.Add(pnlWindowsAuth);
            panelTopB.Controls.Add(pnlManualAuth);
            errorProvider.SetError(panelTopB, resources.GetString("panelTopB.Error"));
            panelTopB.Font = null;
            errorProvider.SetIconAlignment(panelTopB, (ErrorIconAlignment) resources.GetObject("panelTopB.IconAlignment"));
            errorProvider.SetIconPadding(panelTopB, (int) resources.GetObject("panelTopB.IconPadding"));
            panelTopB.Name = "panelTopB";
            // 
            // lblPort
            // 
            lblPort.AccessibleDescription = null;
            lblPort.AccessibleName = null;
            resources.ApplyResources(lblPort, "lblPort");
            errorProvider.SetError(lblPort, resources.GetString("lblPort.Error"));
            lblPort.Font = null;
            errorProvider.SetIconAlignment(lblPort, (ErrorIconAlignment) resources.GetObject("lblPort.IconAlignment"));
            errorProvider.SetIconPadding(lblPort, (int) resources.GetObject("lblPort.IconPadding"));
            lblPort.Name = "lblPort";
            // 
            // spPort
            // 
            spPort.AccessibleDescription = null;
            spPort.AccessibleName = null;
            resources.ApplyResources(spPort, "spPort");
            errorProvider.SetError(spPort, resources.GetString("spPort.Error"));
            spPort.Font = null;
            errorProvider.SetIconAlignment(spPort, (ErrorIconAlignment) resources.GetObject("spPort.IconAlignment"));
            errorProvider.SetIconPadding(spPort, (int) resources.GetObject("spPort.IconPadding"));
            spPort.Maximum = new decimal(new int[] {65535, 0, 0, 0});
            spPort.Minimum = new decimal(new int[] {1, 0, 0, 0});
            spPort.Name = "spPort";
            spPort.Value = new decimal(new int[] {1, 0, 0, 0});
            // 
            // lbServerHost
            // 
            lbServerHost.AccessibleDescription = null;
            lbServerHost.AccessibleName = null;
            resources.ApplyResources(lbServerHost, "lbServerHost");
            errorProvider.SetError(lbServerHost, resources.GetString("lbServerHost.Error"));
            lbServerHost.Font = null;
            errorProvider.SetIconAlignment(lbServerHost, (ErrorIconAlignment) resources.GetObject("lbServerHost.IconAlignment"));
            errorProvider.SetIconPadding(lbServerHost, (int) resources.GetObject("lbServerHost.IconPadding"));
            lbServerHost.Name = "lbServerHost";
            // 
            // cmbLoginType
            // 
            cmbLoginType.AccessibleDescription = null;
            cmbLoginType.AccessibleName = null;
            resources.ApplyResources(cmbLoginType, "cmbLoginType");
            cmbLoginType.BackgroundImage = null;
            cmbLoginType.DropDownStyle = ComboBoxStyle.DropDownList;
            errorProvider.SetError(cmbLoginType, resources.GetString("cmbLoginType.Error"));
            cmbLoginType.Font = null;
            cmbLoginType.FormattingEnabled = true;
            errorProvider.SetIconAlignment(cmbLoginType, (ErrorIconAlignment) resources.GetObject("cmbLoginType.IconAlignment"));
            errorProvider.SetIconPadding(cmbLoginType, (int) resources.GetObject("cmbLoginType.IconPadding"));
            cmbLoginType.Items.AddRange(new object[]
                                            {
                                                resources.GetString("cmbLoginType.Items"),
                                                resources.GetString("cmbLoginType.Items1")
                                            });
            cmbLoginType.Name = "cmbLoginType";
            cmbLoginType.SelectedIndexChanged += cmbLoginType_SelectedIndexChanged;
            // 
            // lblLoginType
            // 
            lblLoginType.AccessibleDescription = null;
            lblLoginType.AccessibleName = null;
            resources.ApplyResources(lblLoginType, "lblLoginType");
            errorProvider.SetError(lblLoginType, resources.GetString("lblLoginType.Error"));
            lblLoginType.Font = null;
            errorProvider.SetIconAlignment(lblLoginType, (ErrorIconAlignment) resources.GetObject("lblLoginType.IconAlignment"));
            errorProvider.SetIconPadding(lblLoginType, (int) resources.GetObject("lblLoginType.IconPadding"));
            lblLoginType.Name = "lblLoginType";
            // 
            // pnlWindowsAuth
            // 
            pnlWindowsAuth.AccessibleDescription = null;
            pnlWindowsAuth.AccessibleName = null;
            resources.ApplyResources(pnlWindowsAuth, "pnlWindowsAuth");
            pnlWindowsAuth.BackgroundImage = null;
            pnlWindowsAuth.Controls.Add(tbServicePrincipalName);
            pnlWindowsAuth.Controls.Add(lblServicePrincipalName);
            errorProvider.SetError(pnlWindowsAuth, resources.GetString("pnlWindowsAuth.Error"));
            pnlWindowsAuth.Font = null;
            errorProvider.SetIconAlignment(pnlWindowsAuth, (ErrorIconAlignment) resources.GetObject("pnlWindowsAuth.IconAlignment"));
            errorProvider.SetIconPadding(pnlWindowsAuth, (int) resources.GetObject("pnlWindowsAuth.IconPadding"));
            pnlWindowsAuth.Name = "pnlWindowsAuth";
            // 
            // tbServicePrincipalName
            // 
            tbServicePrincipalName.AccessibleDescription = null;
            tbServicePrincipalName.AccessibleName = null;
            resources.ApplyResources(tbServicePrincipalName, "tbServicePrincipalName");
            tbServicePrincipalName.BackgroundImage = null;
            errorProvider.SetError(tbServicePrincipalName, resources.GetString("tbServicePrincipalName.Error"));
            tbServicePrincipalName.Font = null;
            errorProvider.SetIconAlignment(tbServicePrincipalName, (ErrorIconAlignment) resources.GetObject("tbServicePrincipalName.IconAlignment"));
            errorProvider.SetIconPadding(tbServicePrincipalName, (int) resources.GetObject("tbServicePrincipalName.IconPadding"));
            tbServicePrincipalName.Name = "tbServicePrincipalName";
            tbServicePrincipalName.Validating += tbServicePrincipalName_Validating;
            // 
            // lblServicePrincipalName
            // 
            lblServicePrincipalName.AccessibleDescription = null;
            lblServicePrincipalName.AccessibleName = null;
            resources.ApplyResources(lblServicePrincipalName, "lblServicePrincipalName");
            errorProvider.SetError(lblServicePrincipalName, resources.GetString("lblServicePrincipalName.Error"));
            lblServicePrincipalName.Font = null;
            errorProvider.SetIconAlignment(lblServicePrincipalName, (ErrorIconAlignment) resources.GetObject("lblServicePrincipalName.IconAlignment"));
            errorProvider.SetIconPadding(lblServicePrincipalName, (int) resources.GetObject("lblServicePrincipalName.IconPadding"));
            lblServicePrincipalName.Name = "lblServicePrincipalName";
            // 
            // pnlManualAuth
            // 
            pnlManualAuth.AccessibleDescription = null;
            pnlManualAuth.AccessibleName = null;
            resources.ApplyResources(pnlManualAuth, "pnlManualAuth");
            pnlManualAuth.BackgroundImage = null;
            pnlManualAuth.Controls.Add(tbPassword);
            pnlManualAuth.Controls.Add(tbUsername);
            pnlManualAuth.Controls.Add(lblUsername);
            pnlManualAuth.Controls.Add(lblPassword);
            errorProvider.SetError(pnlManualAuth, resources.GetString("pnlManualAuth.Error"));
            pnlManualAuth.Font = null;
            errorProvider.SetIconAlignment(pnlManualAuth, (ErrorIconAlignment) resources.GetObject("pnlManualAuth.IconAlignment"));
            errorProvider.SetIconPadding(pnlManualAuth, (int) resources.GetObject("pnlManualAuth.IconPadding"));
            pnlManualAuth.Name = "pnlManualAuth";
            // 
            // tbPassword
            // 
            tbPassword.AccessibleDescription = null;
            tbPassword.AccessibleName = null;
            resources.ApplyResources(tbPassword, "tbPassword");
            tbPassword.BackgroundImage = null;
            errorProvider.SetError(tbPassword, resources.GetString("tbPassword.Error"));
            tbPassword.Font = null;
            errorProvider.SetIconAlignment(tbPassword, (ErrorIconAlignment) resources.GetObject("tbPassword.IconAlignment"));
            errorProvider.SetIconPadding(tbPassword, (int) resources.GetObject("tbPassword.IconPadding"));
            tbPassword.Name = "tbPassword";
            tbPassword.Validating += tbPassword_Validating;
            // 
            // tbUsername
            // 
            tbUsername.AccessibleDescription = null;
            tbUsername.AccessibleName = null;
            resources.ApplyResources(tbUsername, "tbUsername");
            tbUsername.BackgroundImage = null;
            errorProvider.SetError(tbUsername, resources.GetString("tbUsername.Error"));
            tbUsername.Font = null;
            errorProvider.SetIconAlignment(tbUsername, (ErrorIconAlignment) resources.GetObject("tbUsername.IconAlignment"));
            errorProvider.SetIconPadding(tbUsername, (int) resources.GetObject("tbUsername.IconPadding"));
            tbUsername.Name = "tbUsername";
            tbUsername.Validating += tbUsername_Validating;
            // 
            // lblUsername
            // 
            lblUsername.AccessibleDescription = null;
            lblUsername.AccessibleName = null;
            resources.ApplyResources(lblUsername, "lblUsername");
            errorProvider.SetError(lblUsername, resources.GetString("lblUsername.Error"));
            lblUsername.Font = null;
            errorProvider.SetIconAlignment(lblUsername, (ErrorIconAlignment) resources.GetObject("lblUsername.IconAlignment"));
            errorProvider.SetIconPadding(lblUsername, (int) resources.GetObject("lblUsername.IconPadding"));
            lblUsername.Name = "lblUsername";
            // 
            // lblPassword
            // 
            lblPassword.AccessibleDescription = null;
            lblPassword.AccessibleName = null;
            resources.ApplyResources(lblPassword, "lblPassword");
            errorProvider.SetError(lblPassword, resources.GetString("lblPassword.Error"));
            lblPassword.Font = null;
            errorProvider.SetIconAlignment(lblPassword, (ErrorIconAlignment) resources.GetObject("lblPassword.IconAlignment"));
            errorProvider.SetIconPadding(lblPassword, (int) resources.GetObject("lblPassword.IconPadding"));
            lblPassword.Name = "lblPassword";
            // 
            // pnlTopA
            // 
            pnlTopA.AccessibleDescription = null;
            pnlTopA.AccessibleName = null;
            resources.ApplyResources(pnlTopA, "pnlTopA");
            pnlTopA.BackgroundImage = null;
            pnlTopA.Controls.Add(gbLoginConfig);
            errorProvider.SetError(pnlTopA, resources.GetString("pnlTopA.Error"));
            pnlTopA.Font = null;
            errorProvider.SetIconAlignment(pnlTopA, (ErrorIconAlignment) resources.GetObject("pnlTopA.IconAlignment"));
            errorProvider.SetIconPadding(pnlTopA, (int) resources.GetObject("pnlTopA.IconPadding"));
            pnlTopA.Name = "pnlTopA";
            // 
            // GeneralConfiguration
            // 
            AcceptButton = btnOK;
            AccessibleDescription = null;
            AccessibleName = null;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            AutoValidate = AutoValidate.EnableAllowFocusChange;
            BackgroundImage = null;
            CancelButton = btnCancel;
            Controls.Add(pnlBottomA);
            Controls.Add(pnlTopA);
            Font = null;
            Icon = Images.MailExpress;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "GeneralConfiguration";
            SizeGripStyle = SizeGripStyle.Hide;
            Load += GeneralConfiguration_Load;
            ((ISupportInitialize) errorProvider).EndInit();
            pnlBottomA.ResumeLayout(false);
            pnlPrimaryButtons.ResumeLayout(false);
            gbLoggingConfiguration.ResumeLayout(false);
            gbLoggingConfiguration.PerformLayout();
            gbLoginConfig.ResumeLayout(false);
            gbLoginConfig.PerformLayout();
            pnlBottomB.ResumeLayout(false);
            panelTopB.ResumeLayout(false);
            panelTopB.PerformLayout();
            ((ISupportInitialize) spPort).EndInit();
            pnlWindowsAuth.ResumeLayout(false);
            pnlWindowsAuth.PerformLayout();
            pnlManualAuth.ResumeLayout(false);
            pnlManualAuth.PerformLayout();
            pnlTopA.ResumeLayout(false);
            pnlTopA.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
