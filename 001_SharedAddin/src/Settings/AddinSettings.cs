/*
 * Holds one process-wide set of add-in settings that starts from built-in defaults and, when
 * LoadAllSettings is called, takes stored values from a per-user registry key and from an XML
 * file. The properties fall into two groups. Those marked XmlIgnore are kept in the registry, and
 * the rest (toolbar and task pane layout, notification and attachment options) are written and
 * read through XmlSerializer. Instance creates the single object lazily under a lock, and
 * construction fills in only defaults. Callers must call LoadAllSettings to see stored values and
 * SaveAllSettings to keep changes. Each load or save step catches its own exceptions and reports
 * them through the logger, or through a message box when no logger is set.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Office.Core;
using Microsoft.Win32;
using SharedAddin.Log;
using AddinSettingsResources = SharedAddin.Resources.Settings.AddinSettings;

namespace SharedAddin.Settings
{
    /// <summary>
    /// User-configurable settings that should apply across the application.
    /// </summary>
    [Serializable]
    public sealed class AddinSettings
    {
        #region Member Variables

        public static readonly int MaxAttachmentsPerEmail = 100;
        /// <summary>
        /// Relative path under HKEY_CURRENT_USER of the key that holds the registry-resident
        /// settings; both load and save open it with CreateSubKey, so the key exists after either
        /// has run.
        /// </summary>
        public static readonly string RegistrySettingsKey = @"Software\CaldaVel\Mail Express Outlook Addin\Settings";

        /// <summary>
        /// Value names inside the settings key; loading falls back to the default when a name is
        /// absent, so renaming one makes an existing stored value unreadable.
        /// </summary>
        private const string HTTP_PROXY_CREDENTIAL_TYPE_REGISTRY_SETTING_NAME = "HttpProxyCredentialType";
        private const string SERVICE_PRINCIPAL_NAME_REGISTRY_SETTING_NAME = "ServicePrincipalName";
        private const string COMMUNICATION_TIMEOUT_REGISTRY_SETTING_NAME = "CommunicationTimeout";
        private const string USE_DEFAULT_WEB_PROXY_REGISTRY_SETTING_NAME = "UseDefaultWebProxy";
        private const string MAX_RECEIVED_MESSAGE_SIZE_REGISTRY_SETTING_NAME = "MaxReceivedMessageSize";
        private const string MAX_STRING_CONTENT_LENGTH_REGISTRY_SETTING_NAME = "MaxStringContentLength";
        private const string MAX_BUFFER_POOL_SIZE_REGISTRY_SETTING_NAME = "MaxBufferPoolSize";
        private const string MAX_BUFFER_SIZE_REGISTRY_SETTING_NAME = "MaxBufferSize";
        private const string LOG_FILE_LOCATION_REGISTRY_SETTING_NAME = "LogFileLocation";
        private const string LOGIN_TYPE_REGISTRY_SETTING_NAME = "LoginType";
        private const string USERNAME_REGISTRY_SETTING_NAME = "Username";
        private const string PASSWORD_REGISTRY_SETTING_NAME = "Password";
        private const string HOST_REGISTRY_SETTING_NAME = "Host";
        private const string PORT_REGISTRY_SETTING_NAME = "Port";
        private const string LANGUAGE_REGISTRY_SETTING_NAME = "Language";
        private const string AUTO_DETECT_LANGUAGE_REGISTRY_SETTING_NAME = "AutoDetectLanguage";
        private const string FILE_STORE_PATH_REGISTRY_SETTING_NAME = "FileStorePath";
        private const string DEVELOPER_TOOLS_REGISTRY_SETTING_NAME = "UseDeveloperTools";
        private const string UNSAFE_ATTACHMENT_CHECK_REGISTRY_SETTING_NAME = "UnsafeAttachmentCheck";
        private const string SUPPORTED_ACCOUNT_CHECK_REGISTRY_SETTING_NAME = "SupportedAccountCheck";
        private const string PROMPT_WHEN_IRM_PERMISSION_UNSUPPORTED_SETTING_NAME = "PromptWhenIrmPermUnsupported";
        private const string USE_STANDARD_ATTACH_FILE_BEHAVIOR = "UseStandardAttachFileBehavior";
        private const string UPLOAD_CHUNK_SIZE_REGISTRY_SETTING_NAME = "ChunkSize";

        /// <summary>
        /// These defaults are used at construction and also as fallbacks for missing registry
        /// values, so loading from an empty key leaves each registry-resident property equal to its
        /// constructed default.
        /// </summary>
        private const LOGIN_TYPE DEFAULT_LOGIN_TYPE_INDEX = LOGIN_TYPE.WINDOWS;
        private const string DEFAULT_LOG_FILE_LOCATION = "";
        private const string DEFAULT_USERNAME = "";
        private const string DEFAULT_PASSWORD = "";
        private const string DEFAULT_HOST_NAME = "localhost";
        private const int DEFAULT_PORT = 443;
        private const int MAX_PORT = 65535;
        private const int MIN_PORT = 1;
        private const bool DEFAULT_SEND_PICKUP_PAGE_LINK_ONLY = false;
        private const bool DEFAULT_DOWNLOAD_NOTIFICATIONS = false;
        private const int DEFAULT_PRIMARY_TOOLBAR_TOP = 0;
        private const int DEFAULT_PRIMARY_TOOLBAR_LEFT = 0;
        private const bool DEFAULT_PRIMARY_TOOLBAR_VISIBLE = true;
        private const MsoBarPosition DEFAULT_PRIMARY_TOOLBAR_POSITION = MsoBarPosition.msoBarTop;
        private const int DEFAULT_PRIMARY_TOOLBAR_ROW_INDEX = -1;
        private const int DEFAULT_TASK_PANE_DOCK_POSITION = -1;
        private const int DEFAULT_TASK_PANE_WIDTH = 305;
        private const int DEFAULT_TASK_PANE_HEIGHT = 600;
        private const bool DEFAULT_TASK_PANE_VISIBLE = false;
        private const HttpProxyCredentialType DEFAULT_HTTP_PROXY_CREDENTIAL_TYPE = HttpProxyCredentialType.None;
        /// <summary>
        /// Built by constant concatenation from the default host, so it evaluates to
        /// "HTTP/localhost"; it does not follow a Host value loaded later.
        /// </summary>
        private const string DEFAULT_SERVICE_PRINCIPAL_NAME = "HTTP/" + DEFAULT_HOST_NAME;
        /// <summary>
        /// Kept as a string in hours:minutes:seconds form, one minute here; this class stores and
        /// returns it without parsing it.
        /// </summary>
        private const string DEFAULT_COMMUNICATION_TIMEOUT = "00:01:00";
        private const int DEFAULT_MAX_RECEIVED_MESSAGE_SIZE = 2097152; // 2 MB
        private const int DEFAULT_MAX_BUFFER_POOL_SIZE = 4194304; // 4 MB
        private const int DEFAULT_MAX_BUFFER_SIZE = 2097152; // 2 MB
        private const int DEFAULT_USE_DEFAULT_WEB_PROXY = 1;
        private const int DEFAULT_MAX_STRING_CONTENT_LENGTH = 2097152; // 2 MB
        private const int DEFAULT_UPLOAD_CHUNK_SIZE = 1048576; // 1 MB
        private const int DEFAULT_USE_DEVELOPER_TOOLS = 0;
        private const int DEFAULT_UNSAFE_ATTACHMENT_CHECK = 1;
        private const int DEFAULT_SUPPORTED_ACCOUNT_CHECK = 1;
        private const int DEFAULT_USE_STANDARD_ATTACH_FILE_BEHAVIOR = 0;
        private const int DEFAULT_AUTO_DETECT_LANGUAGE = 0;
        private const string DEFAULT_LANGUAGE = "";
        private const bool DEFAULT_PROMPT_WHEN_IRM_PERMISSION_UNSUPPORTED = true;

        /// <summary>
        /// File name of the XML settings, combined with Assembly.AssemblyPath in the constructor to
        /// form _xmlSettingsPath.
        /// </summary>
        private const string SETTINGS_FILE_NAME = "settings.config";
        /// <summary>
        /// Relative folder appended to the user's local application data folder to build
        /// DEFAULT_FILE_STORE_PATH.
        /// </summary>
        private const string DEFAULT_FILE_STORE_RELATIVE_PATH = @"CaldaVel\Mail Express Outlook Addin";

        // Changing this value with this application will break backward compatibility when deserializing the resultant XML file
        private const string SERIALIZATION_VERSION = "1.0";

        /// <summary>
        /// Buffer size passed to both FileStream constructors, the one that reads the XML file and
        /// the one that writes it.
        /// </summary>
        private const int SERIALIZATION_BUFFER_SIZE = 1024; // 1 KB

        private readonly string DEFAULT_ATTACH_FILE_DIR_PATH = string.Empty;
        /// <summary>
        /// An instance readonly field rather than a const because its value depends on the user's
        /// environment; the constructor must assign it before LoadDefaultSettingValues copies it
        /// into FileStorePath.
        /// </summary>
        private readonly string DEFAULT_FILE_STORE_PATH;

        /// <summary>
        /// The single shared instance; volatile, so a thread that sees it non-null outside the lock
        /// also sees a fully constructed object.
        /// </summary>
        private static volatile AddinSettings _instance;
        /// <summary>
        /// Lock object that guards the creation of _instance in Instance.
        /// </summary>
        private static object _padlock = new object();

        /// <summary>
        /// Full path of the XML settings file, fixed at construction and used by both the XML load
        /// and the XML save.
        /// </summary>
        private readonly string _xmlSettingsPath;
        #endregion

        #region Properties

        /// <summary>
        /// Serialized into the XML file and copied back on load; the load does not compare it with
        /// SERIALIZATION_VERSION, so a file with another version is accepted as it is.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// XmlIgnore keeps this property and the others marked with it out of the XML file; they
        /// are kept only in the registry, and SaveRegistryDestinedSettings writes back only some of
        /// them.
        /// </summary>
        [XmlIgnore]
        public string Host { get; set; }
        [XmlIgnore]
        public int Port { get; set; }
        [XmlIgnore]
        public LOGIN_TYPE LoginType { get; set; }
        [XmlIgnore]
        public string Username { get; set; }
        [XmlIgnore]
        public string Password { get; set; }
        [XmlIgnore]
        public string LogFileLocation { get; set; }
        [XmlIgnore]
        public HttpProxyCredentialType HttpProxyCredentialType { get; set; }
        [XmlIgnore]
        public string ServicePrincipalName { get; set; }
        [XmlIgnore]
        public string CommunicationTimeout { get; set; }
        [XmlIgnore]
        public int UseDefaultWebProxy { get; set; }
        [XmlIgnore]
        public int MaxReceivedMessageSize { get; set; }
        [XmlIgnore]
        public int MaxBufferPoolSize { get; set; }
        [XmlIgnore]
        public int MaxBufferSize { get; set; }
        [XmlIgnore]
        public int MaxStringContentLength { get; set; }
        [XmlIgnore]
        public string Language { get; set; }
        [XmlIgnore]
        public bool AutoDetectLanguage { get; set; }
        [XmlIgnore]
        public string FileStorePath { get; set; }
        [XmlIgnore]
        public bool UseDeveloperTools { get; set; }
        [XmlIgnore]
        public bool UnsafeAttachmentCheck { get; set; }
        [XmlIgnore]
        public bool SupportedAccountCheck { get; set; }
        [XmlIgnore]
        public bool UseStandardAttachFileBehavior { get; set; }
        [XmlIgnore]
        public int UploadChunkSize { get; set; }

        /// <summary>
        /// From here on, properties are serialized by XmlSerializer and restored one by one in
        /// LoadXmlResidentSettings; a property added here also needs a copy line there, or its
        /// saved value is never read back.
        /// </summary>
        public bool ReceiveDownloadNotifications { get; set; }
        public bool SendPickupPageLinkOnly { get; set; }
        public int PrimaryToolbarTop { get; set; }
        public int PrimaryToolbarLeft { get; set; }
        public int PrimaryToolbarRowIndex { get; set; }
        public bool PrimaryToolbarVisible { get; set; }
        public MsoBarPosition PrimaryToolbarPosition { get; set; }
        public string AttachFileDirPath { get; set; }
        public int TaskPaneDockPosition { get; set; }
        public int TaskPaneHeight { get; set; }
        public int TaskPaneWidth { get; set; }
        public bool TaskPaneVisible { get; set; }
        public bool PromptWhenIrmPermUnsupported { get; set; }

        /// <summary>
        /// Creates the shared object lazily with double-checked locking. The unlocked test skips
        /// the lock once the object exists, and the second test inside the lock stops two threads
        /// that both saw null from each building an instance.
        /// </summary>
        public static AddinSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AddinSettings();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Constructor. Declared private since this class is a Singleton.
        /// </summary>
        private AddinSettings()
        {
            // Only a successful XML load overwrites this, so without a settings file Version stays
            // at the current serialization version.
            Version = SERIALIZATION_VERSION;
            // Must be assigned before LoadDefaultSettingValues runs, because that method copies it
            // into FileStorePath.
            DEFAULT_FILE_STORE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DEFAULT_FILE_STORE_RELATIVE_PATH);
            _xmlSettingsPath = Path.Combine(Assembly.AssemblyPath, SETTINGS_FILE_NAME);
            // Only defaults are applied here; stored values arrive when a caller runs
            // LoadAllSettings on the instance.
            LoadDefaultSettingValues();
        }

        /// <summary>
        /// Loads default values to all fields settable by user.
        /// </summary>
        private void LoadDefaultSettingValues()
        {
            // AutoDetectLanguage, UseDeveloperTools and UseStandardAttachFileBehavior are not set
            // here; they keep the CLR default of false, which matches their zero defaults.
            LogFileLocation = DEFAULT_LOG_FILE_LOCATION;
            FileStorePath = DEFAULT_FILE_STORE_PATH;
            Language = DEFAULT_LANGUAGE;
            LoginType = DEFAULT_LOGIN_TYPE_INDEX;
            Username = DEFAULT_USERNAME;
            Password = DEFAULT_PASSWORD;
            Host = DEFAULT_HOST_NAME;
            Port = DEFAULT_PORT;
            SendPickupPageLinkOnly = DEFAULT_SEND_PICKUP_PAGE_LINK_ONLY;
            ReceiveDownloadNotifications = DEFAULT_DOWNLOAD_NOTIFICATIONS;
            PrimaryToolbarLeft = DEFAULT_PRIMARY_TOOLBAR_LEFT;
            PrimaryToolbarTop = DEFAULT_PRIMARY_TOOLBAR_TOP;
            PrimaryToolbarPosition = DEFAULT_PRIMARY_TOOLBAR_POSITION;
            PrimaryToolbarRowIndex = DEFAULT_PRIMARY_TOOLBAR_ROW_INDEX;
            PrimaryToolbarVisible = DEFAULT_PRIMARY_TOOLBAR_VISIBLE;
            TaskPaneDockPosition = DEFAULT_TASK_PANE_DOCK_POSITION;
            TaskPaneHeight = DEFAULT_TASK_PANE_HEIGHT;
            TaskPaneWidth = DEFAULT_TASK_PANE_WIDTH;
            TaskPaneVisible = DEFAULT_TASK_PANE_VISIBLE;
            HttpProxyCredentialType = DEFAULT_HTTP_PROXY_CREDENTIAL_TYPE;
            ServicePrincipalName = DEFAULT_SERVICE_PRINCIPAL_NAME;
            CommunicationTimeout = DEFAULT_COMMUNICATION_TIMEOUT;
            UseDefaultWebProxy = DEFAULT_USE_DEFAULT_WEB_PROXY;
            MaxReceivedMessageSize = DEFAULT_MAX_RECEIVED_MESSAGE_SIZE;
            MaxBufferPoolSize = DEFAULT_MAX_BUFFER_POOL_SIZE;
            MaxBufferSize = DEFAULT_MAX_BUFFER_SIZE;
            MaxStringContentLength = DEFAULT_MAX_STRING_CONTENT_LENGTH;
            UploadChunkSize = DEFAULT_UPLOAD_CHUNK_SIZE;
            AttachFileDirPath = DEFAULT_ATTACH_FILE_DIR_PATH;
            PromptWhenIrmPermUnsupported = DEFAULT_PROMPT_WHEN_IRM_PERMISSION_UNSUPPORTED;
            // The integer defaults become booleans by the same greater-than-zero rule the registry
            // load uses, so 1 gives true.
            UnsafeAttachmentCheck = DEFAULT_UNSAFE_ATTACHMENT_CHECK > 0;
            SupportedAccountCheck = DEFAULT_SUPPORTED_ACCOUNT_CHECK > 0;
        }

        /// <summary>
        /// Retrieves existing user-defined settings from
        /// a place different from XML file.
        /// </summary>
        private void LoadRegistryResidentSettings()
        {
            try
            {
                // CreateSubKey opens the key, or creates it when absent, so on a first run the key
                // is created empty and every GetValue below returns its default.
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(RegistrySettingsKey);

                if (settingsKey != null)
                {
                    // A missing value yields the default, and a blank one is trimmed and replaced;
                    // for example "  " becomes "" and then "localhost".
                    string tempHost = settingsKey.GetValue(HOST_REGISTRY_SETTING_NAME, DEFAULT_HOST_NAME).ToString().Trim();
                    Host = tempHost.Length > 0 ? tempHost : DEFAULT_HOST_NAME;
                    // The cast expects a DWORD value; a value stored as another registry type
                    // makes it throw, which sends control to the catch and leaves every setting
                    // below at its earlier value.
                    Port = (int) settingsKey.GetValue(PORT_REGISTRY_SETTING_NAME, DEFAULT_PORT);

                    // Out-of-range ports fall back to the default; for example, both 0 and 70000
                    // become 443.
                    if(Port < MIN_PORT || Port > MAX_PORT)
                    {
                        Port = DEFAULT_PORT;
                    }

                    // Reads the stored name, or the default enum's name, upper-cases it and parses
                    // it, so "windows" gives LOGIN_TYPE.WINDOWS; a name that matches no member
                    // makes Enum.Parse throw into the catch.
                    LoginType = (LOGIN_TYPE)Enum.Parse(typeof(LOGIN_TYPE), settingsKey.GetValue(LOGIN_TYPE_REGISTRY_SETTING_NAME, DEFAULT_LOGIN_TYPE_INDEX).ToString().ToUpper());
                    Username = settingsKey.GetValue(USERNAME_REGISTRY_SETTING_NAME, DEFAULT_USERNAME).ToString();
                    Password = settingsKey.GetValue(PASSWORD_REGISTRY_SETTING_NAME, DEFAULT_PASSWORD).ToString();
                    LogFileLocation = settingsKey.GetValue(LOG_FILE_LOCATION_REGISTRY_SETTING_NAME, DEFAULT_LOG_FILE_LOCATION).ToString().Trim();
                    // The fallback is the boxed enum itself, and a stored DWORD unboxes to the
                    // enum member with the same numeric value.
                    HttpProxyCredentialType = (HttpProxyCredentialType) settingsKey.GetValue(HTTP_PROXY_CREDENTIAL_TYPE_REGISTRY_SETTING_NAME, DEFAULT_HTTP_PROXY_CREDENTIAL_TYPE);
                    ServicePrincipalName = settingsKey.GetValue(SERVICE_PRINCIPAL_NAME_REGISTRY_SETTING_NAME, DEFAULT_SERVICE_PRINCIPAL_NAME).ToString().Trim();
                    CommunicationTimeout = settingsKey.GetValue(COMMUNICATION_TIMEOUT_REGISTRY_SETTING_NAME, DEFAULT_COMMUNICATION_TIMEOUT).ToString();
                    // UseDefaultWebProxy, the message size limits, UploadChunkSize,
                    // CommunicationTimeout, HttpProxyCredentialType and the check flags are read
                    // here but never written by SaveRegistryDestinedSettings, so their values come
                    // only from the key as found or from defaults.
                    UseDefaultWebProxy = (int) settingsKey.GetValue(USE_DEFAULT_WEB_PROXY_REGISTRY_SETTING_NAME, DEFAULT_USE_DEFAULT_WEB_PROXY);
                    MaxReceivedMessageSize = (int) settingsKey.GetValue(MAX_RECEIVED_MESSAGE_SIZE_REGISTRY_SETTING_NAME, DEFAULT_MAX_RECEIVED_MESSAGE_SIZE);
                    MaxBufferPoolSize = (int) settingsKey.GetValue(MAX_BUFFER_POOL_SIZE_REGISTRY_SETTING_NAME, DEFAULT_MAX_BUFFER_POOL_SIZE);
                    MaxBufferSize = (int) settingsKey.GetValue(MAX_BUFFER_SIZE_REGISTRY_SETTING_NAME, DEFAULT_MAX_BUFFER_SIZE);
                    MaxStringContentLength = (int) settingsKey.GetValue(MAX_STRING_CONTENT_LENGTH_REGISTRY_SETTING_NAME, DEFAULT_MAX_STRING_CONTENT_LENGTH);
                    UploadChunkSize = (int) settingsKey.GetValue(UPLOAD_CHUNK_SIZE_REGISTRY_SETTING_NAME, DEFAULT_UPLOAD_CHUNK_SIZE);
                    FileStorePath = settingsKey.GetValue(FILE_STORE_PATH_REGISTRY_SETTING_NAME, DEFAULT_FILE_STORE_PATH).ToString().Trim();
                    // Flags are stored as DWORDs and count as on only when greater than zero, so 0
                    // and negative values both read as false.
                    UseDeveloperTools = (int)settingsKey.GetValue(DEVELOPER_TOOLS_REGISTRY_SETTING_NAME, DEFAULT_USE_DEVELOPER_TOOLS) > 0;
                    UnsafeAttachmentCheck = (int)settingsKey.GetValue(UNSAFE_ATTACHMENT_CHECK_REGISTRY_SETTING_NAME, DEFAULT_UNSAFE_ATTACHMENT_CHECK) > 0;
                    SupportedAccountCheck = (int)settingsKey.GetValue(SUPPORTED_ACCOUNT_CHECK_REGISTRY_SETTING_NAME, DEFAULT_SUPPORTED_ACCOUNT_CHECK) > 0;
                    Language = settingsKey.GetValue(LANGUAGE_REGISTRY_SETTING_NAME, DEFAULT_LANGUAGE).ToString().Trim();
                    AutoDetectLanguage = (int)settingsKey.GetValue(AUTO_DETECT_LANGUAGE_REGISTRY_SETTING_NAME, DEFAULT_AUTO_DETECT_LANGUAGE) > 0;
                    UseStandardAttachFileBehavior = (int)settingsKey.GetValue(USE_STANDARD_ATTACH_FILE_BEHAVIOR, DEFAULT_USE_STANDARD_ATTACH_FILE_BEHAVIOR) > 0;
                    settingsKey.Close();
                }
            }
            catch (Exception exception)
            {
                // Uses a message box when no logger exists so the failure is still reported; the
                // exception is not rethrown, and LoadAllSettings goes on to the XML step.
                if (Logger.Log != null)
                    Logger.Log.Error("Loading addin registry-based settings", exception);
                else
                    MessageBox.Show(string.Format(AddinSettingsResources.ErrorLoadingRegistrySettingsMessage, exception.Message));
            }
        }

        /// <summary>
        /// Retrieves existing user-defined settings from the settings
        /// XML file.
        /// </summary>
        private void LoadXmlResidentSettings()
        {
            try
            {
                // A missing file is not an error, and the XML-resident properties keep their
                // current values.
                if (File.Exists(_xmlSettingsPath))
                {
                    // Opened read-only with read sharing, so other readers may open the file at
                    // the same time while writers are refused.
                    using (var fileStream = new FileStream(_xmlSettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read, SERIALIZATION_BUFFER_SIZE, false))
                    {
                        var serializer = new XmlSerializer(typeof (AddinSettings));
                        // Deserialization builds a separate AddinSettings object; its values are
                        // copied onto this instance, so Instance keeps returning the same
                        // reference to every caller.
                        var deserializedSettings = (AddinSettings) serializer.Deserialize(fileStream);
                        Version = deserializedSettings.Version;
                        ReceiveDownloadNotifications = deserializedSettings.ReceiveDownloadNotifications;
                        SendPickupPageLinkOnly = deserializedSettings.SendPickupPageLinkOnly;
                        PrimaryToolbarTop = deserializedSettings.PrimaryToolbarTop;
                        PrimaryToolbarLeft = deserializedSettings.PrimaryToolbarLeft;
                        PrimaryToolbarPosition = deserializedSettings.PrimaryToolbarPosition;
                        PrimaryToolbarRowIndex = deserializedSettings.PrimaryToolbarRowIndex;
                        PrimaryToolbarVisible = deserializedSettings.PrimaryToolbarVisible;
                        TaskPaneDockPosition = deserializedSettings.TaskPaneDockPosition;
                        TaskPaneVisible = deserializedSettings.TaskPaneVisible;
                        TaskPaneHeight = deserializedSettings.TaskPaneHeight;
                        TaskPaneWidth = deserializedSettings.TaskPaneWidth;
                        AttachFileDirPath = deserializedSettings.AttachFileDirPath;
                        PromptWhenIrmPermUnsupported = deserializedSettings.PromptWhenIrmPermUnsupported;
                    }
                }
            }
            catch (Exception exception)
            {
                if (Logger.Log != null)
                    Logger.Log.Error("Loading addin XML-based settings", exception);
                else
                    MessageBox.Show(string.Format(AddinSettingsResources.ErrorLoadingXMLSettingsMessage, exception.Message));
            }
        }

        /// <summary>
        /// Load all previously saved settings.
        /// </summary>
        public void LoadAllSettings()
        {
            // Registry first, then XML. The two steps set different properties, so neither
            // overwrites the other, and because each catches its own exceptions, a registry
            // failure does not stop the XML load.
            LoadRegistryResidentSettings();
            LoadXmlResidentSettings();
        }

        /// <summary>
        /// Save all settings.
        /// </summary>
        public void SaveAllSettings()
        {
            // Same split as loading; each step catches its own errors, so a registry failure does
            // not prevent writing the XML file.
            SaveRegistryDestinedSettings();
            SaveXmlDestinedSettings();
        }

        /// <summary>
        /// Saves current settings in a place different from the settings XML
        /// file.
        /// </summary>
        public void SaveRegistryDestinedSettings()
        {
            try
            {
                // Opens or creates the key with write access, so saving also works when the key
                // does not exist yet.
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(RegistrySettingsKey);

                if (settingsKey != null)
                {
                    // Only these ten values are written; the other registry-resident properties
                    // are left in the key as they were.
                    settingsKey.SetValue(HOST_REGISTRY_SETTING_NAME, Host);
                    settingsKey.SetValue(PORT_REGISTRY_SETTING_NAME, Port);
                    // The enum is neither an int nor a string, so SetValue stores its string form,
                    // for example "WINDOWS", which is the form the load upper-cases and parses.
                    settingsKey.SetValue(LOGIN_TYPE_REGISTRY_SETTING_NAME, LoginType);
                    settingsKey.SetValue(USERNAME_REGISTRY_SETTING_NAME, Username);
                    settingsKey.SetValue(PASSWORD_REGISTRY_SETTING_NAME, Password);
                    settingsKey.SetValue(LOG_FILE_LOCATION_REGISTRY_SETTING_NAME, LogFileLocation);
                    settingsKey.SetValue(FILE_STORE_PATH_REGISTRY_SETTING_NAME, FileStorePath);
                    settingsKey.SetValue(SERVICE_PRINCIPAL_NAME_REGISTRY_SETTING_NAME, ServicePrincipalName);
                    settingsKey.SetValue(LANGUAGE_REGISTRY_SETTING_NAME, Language);
                    // The bool is stored as 1 or 0 to match the greater-than-zero test used when
                    // it is loaded.
                    settingsKey.SetValue(AUTO_DETECT_LANGUAGE_REGISTRY_SETTING_NAME, AutoDetectLanguage ? 1 : 0);
                    settingsKey.Close();
                }
            }
            catch (Exception exception)
            {
                if (Logger.Log != null)
                    Logger.Log.Error("Saving addin registry-based settings", exception);
                else
                    MessageBox.Show(string.Format(AddinSettingsResources.ErrorSavingRegistrySettingsMessage, exception.Message));
            }
        }

        /// <summary>
        /// Saves current settings to the settings XML file.
        /// </summary>
        public void SaveXmlDestinedSettings()
        {
            try
            {
                // FileMode.Create truncates an existing file, and FileShare.None keeps other
                // readers and writers out while it is being rewritten.
                using (var fileStream = new FileStream(_xmlSettingsPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, SERIALIZATION_BUFFER_SIZE, false))
                {
                    var serializer = new XmlSerializer(typeof (AddinSettings));
                    // The file is written as UTF-16 text.
                    var xmlTextWriter = new XmlTextWriter(fileStream, Encoding.Unicode);
                    // Serializes this instance, so only properties without XmlIgnore reach the
                    // file, Version included.
                    serializer.Serialize(xmlTextWriter, this);
                }
            }
            catch (Exception exception)
            {
                if (Logger.Log != null)
                    Logger.Log.Error("Saving addin XML-based settings", exception);
                else
                    MessageBox.Show(string.Format(AddinSettingsResources.ErrorSavingXmlSettingsMessage, exception.Message));
            }
        }
    }
}
