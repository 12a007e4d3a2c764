/*
 * Wires an Outlook add-in into the host application. The constructor captures the Outlook
 * application, opens a Redemption session over the same MAPI object, loads settings and logging,
 * and builds the managers that move packages. AddIn_Startup then subscribes to Outlook events and
 * starts the connection timers. Outgoing mail flows from the ItemSend handler through
 * ProcessMessage into ProcessMessageHelper, which tags the item for processing, cancels the send
 * with a warning, or restores its attachments. State-change events are moved onto thread-pool
 * threads and then marshalled back to the captured UI context, and shutdown runs its disposal and
 * license release on a worker thread while the UI thread keeps pumping messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using From = Microsoft.Office.Core;

using Microsoft.Office.Interop.Outlook;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.GUI;
using SharedAddin.GUI.Forms;
using SharedAddin.GUI.UserControls;
using SharedAddin.Log;
using SharedAddin.Monitors;
using SharedAddin.Processors;
using SharedAddin.Resources;
using SharedAddin.Services;
using SharedAddin.Settings;
using SharedAddin.Upload;
using Microsoft.Win32;
using Redemption;

namespace SharedAddin
{
    /// <summary>
    /// Owns the add-in's managers for the whole session; its static members are set by the
    /// constructor, so the constructor must run before any other code reads them.
    /// </summary>
    public sealed class Addin
    {
        private const string MANIFEST_REGISTRY_SETTING_NAME = "manifest";
        /// <summary>
        /// Suffix the manifest registry value must end with; the helper compares against it after
        /// trimming and lower-casing the value.
        /// </summary>
        private const string VSTO_LOCAL_STRING = "|vstolocal";
        /// <summary>
        /// Root under HKEY_CURRENT_USER; the caller's add-in key name is appended directly, so the
        /// root keeps its trailing backslash.
        /// </summary>
        private const string OFFICE_REGISTRY_KEY_ROOT = @"Software\Microsoft\Office\Outlook\Addins\";
        
        private readonly PackageTransferManager _transferManager;
        private readonly AbstractExchangeState _exchangeState;
        private readonly InspectorManager _inspectorManager;
        private readonly MonitorManager _monitorManager;
        private readonly SecurityManager _securityManager;
        private readonly Preprocessor _preprocessor;
        private readonly Explorer _explorer;
        /// <summary>
        /// Redemption session attached to the same MAPI session that Outlook uses, set up in the
        /// constructor.
        /// </summary>
        private readonly RDOSession _rdoSession;
        private readonly Recovery _recovery;

        /// <summary>
        /// Manual-reset event set once in AddIn_Shutdown; because it is manual-reset it stays
        /// signalled, so every thread that checks it afterwards sees the exit.
        /// </summary>
        public static EventWaitHandle ApplicationExiting { get; private set; }

        /// <summary>
        /// Captured on the constructing thread; AddinStateChangedAsync sends its ribbon and toolbar
        /// updates through it so they run back on that thread.
        /// </summary>
        public static SynchronizationContext SyncContext { get; private set; }

        public static Microsoft.Office.Interop.Outlook.Application Application { get; private set; }

        /// <summary>
        /// Major version parsed from the Outlook version string in the constructor.
        /// </summary>
        public static int OutlookMajorVersion { get; private set; }

        /// <summary>
        /// Static so other code can reach the viewer; it is built on the transfer manager and is
        /// the last thing disposed in AddIn_Shutdown.
        /// </summary>
        public static PackageViewer PackageViewer { get; private set; }

        /// <summary>
        /// Stays null until AddIn_Startup creates it, which is why every use in this class checks
        /// for null first.
        /// </summary>
        public PrimaryCommandBar PrimaryCommandBar { get; private set; }

        public PackageTransferManager TransferManager { get { return _transferManager; } }

        public delegate void ApplicationExitingEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised once from AddIn_Shutdown, after ApplicationExiting is set, with null event
        /// arguments.
        /// </summary>
        public static event ApplicationExitingEventHandler ApplicationExit;
   
        /// <summary>
        /// Order matters here. The version and Application are set first because the rest of the
        /// add-in reads them statically. Settings load before any manager is built, and the logger
        /// loads before the first log call. The viewer control is created on this thread before
        /// SynchronizationContext.Current is read, because a Windows Forms control installs a
        /// WindowsFormsSynchronizationContext on its thread.
        /// </summary>
        public Addin(Microsoft.Office.Interop.Outlook.Application pApplication)
        {
            OutlookMajorVersion = OutlookDetails.GetMajorVersion(pApplication.Version);
            Application = pApplication;
            ApplicationExiting = new ManualResetEvent(false);
            AddinSettings.Instance.LoadAllSettings();
            _rdoSession = RedemptionLoader.new_RDOSession();
            // Handing over Outlook's MAPIOBJECT makes Redemption work on the logged-on Outlook
            // session instead of opening its own.
            _rdoSession.MAPIOBJECT = (pApplication.Session).MAPIOBJECT; 
            Logger.Load();
            Logger.Log.Info(string.Format("Addin starting (version {0})", Assembly.GetExecutingAssembly().GetName().Version));
            _inspectorManager = new InspectorManager();
            _transferManager = new PackageTransferManager();
            PackageViewer = new PackageViewer(_transferManager);
            PackageViewer.CreateControl();
            SyncContext = SynchronizationContext.Current;
            _explorer = Application.ActiveExplorer();
            _exchangeState = EntityFactory.ExchangeState();
            // Handlers are attached here, but the timers that check the Outlook and server
            // connections only start at the end of AddIn_Startup.
            _exchangeState.StateChanged += ExchangeStateChanged;                        
            AddinState.Instance.StateChanged += AddinStateChanged;            
            _preprocessor = new Preprocessor(_transferManager);
            // Recovery and the monitors share the same exchange state, preprocessor and transfer
            // manager instances as the send path.
            _recovery = new Recovery(_exchangeState, _preprocessor, _transferManager);
            _monitorManager = new MonitorManager(_exchangeState, _preprocessor);
            _securityManager = EntityFactory.SecurityManager();
            Logger.Log.Info("Addin instantiated");
        }

        /// <summary>
        /// Hooks the add-in into Outlook once it is built: the toolbar (Outlook 2003 and 2007),
        /// the send and quit events, the explorer's close, the transmission error count; then
        /// checks the monitors, purges stale send options and starts the connection timers.
        /// </summary>
        public void AddIn_Startup()
        {
            Logger.Log.Info("Addin starting up");
            PrimaryCommandBar = EntityFactory.PrimaryCommandBar();
            Application.ItemSend += Application_ItemSend;
            Application.Quit += ShutdownAddin;
            _explorer.Close += SavePrimaryCommandBarPreferences;
            _transferManager.TransmissionErrorCountUpdated += TransmissionErrorCountUpdated;

            // Improper monitor initialization is handed to the monitor manager; startup carries on
            // either way.
            if (!_monitorManager.ProperlyInitialized())
            {
                _monitorManager.HandleImproperInitialization();
            }

            // Stale send-option records are purged before the timers start.
            SendOptions.PurgeStaleSendOptionsRecords();
            StartTimers();
            Logger.Log.Info("Addin started");
        }

        /// <summary>
        /// Reached from the host and from Application.Quit through ShutdownAddin. Any exception is
        /// logged and swallowed, which skips every later step, including disposal of the viewer.
        /// </summary>
        public void AddIn_Shutdown(Object pSender, EventArgs pEventArgs)
        {
            try
            {
                Logger.Log.Info("Addin shutting down");
                Logger.Log.Info("Checking if packages exist when disabled");
                // Runs before the command bar is removed; the warning appears only while an
                // explorer window is still open.
                CheckIfPackagesExistWhenDisabled();
                Logger.Log.Info("Saving addin settings");
                AddinSettings.Instance.SaveAllSettings();
                Logger.Log.Info("Removing primary command bar");
                RemovePrimaryCommandBar();
                Logger.Log.Info("Setting ApplicationExitThreadEvent");
                // Set before the shutdown thread starts, so worker threads that watch this event
                // can begin unwinding while their owners are disposed.
                ApplicationExiting.Set();
                OnApplicationExit(null);
                // Disposal runs on its own thread while this thread pumps messages. The
                // ShutdownTasks comments say disposal waits and shows messages, which needs a
                // responsive UI thread.
                var shutdownThread = new Thread(ShutdownTasks);
                shutdownThread.Start();
                WaitForShutdownThread(shutdownThread);
                Logger.Log.Info("Disposing of package viewer control");
                // Disposed only after the shutdown thread has finished, so nothing running there
                // still uses the viewer.
                PackageViewer.Dispose();
                Logger.Log.Info("Addin shut down");
            }
            catch (System.Exception e)
            {
                Logger.Log.Error("Error shutting down", e);
            }
        }

        /// <summary>
        /// Reads Office's UI language LCID and keeps loaded assemblies whose manifest module name
        /// is in the list, matched case-insensitively. For each class whose namespace contains
        /// ".Resources", it sets the non-public Culture property found with static or instance
        /// lookup. For example, LCID 1036 gives fr-FR, so resource strings follow Office's language
        /// rather than the thread's.
        /// </summary>
        public static void SetAssembliesResourcesLanguage(string[] pAddinAssemblies, Microsoft.Office.Interop.Outlook.Application pApplication)
        {
            int lcid = pApplication.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI);
            var culture = new CultureInfo(lcid);
            IEnumerable<System.Reflection.Assembly> resourceAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(
                delegate(System.Reflection.Assembly a)
                {
                    return pAddinAssemblies.ContainsCaseInsensitive(a.ManifestModule.Name);
                });

            resourceAssemblies.ToList().ForEach(
                delegate(System.Reflection.Assembly assembly)
                {
                    IEnumerable<Type> resourceTypes = assembly.GetTypes().Where(
                        delegate(Type t)
                        {
                            return t.IsClass && t.Namespace != null && t.Namespace.Contains(".Resources");
                        });

                    resourceTypes.ToList().ForEach(delegate(Type t)
                    {
                        PropertyInfo prop = t.GetProperty("Culture", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);

                        if (prop != null)
                        {
                            prop.SetValue(null, culture, null);
                        }
                    });
                });
        }

        /// <summary>
        /// For a supported major of 14, any actual major of 14 or higher passes without a prompt,
        /// so Outlook 15.x is accepted. Any other supported major needs the version string to start
        /// with "&lt;major&gt;.". With a supported major of 12, "12.0.6xxx" passes, while
        /// "11.0.8xxx" shows the mismatch message and returns false.
        /// </summary>
        public static bool OutlookVersionSupported(int pSupportedMajorVersion, int pSupportedDisplayVersion, Microsoft.Office.Interop.Outlook.Application pApplication)
        {
            string expectedVersionNumber = string.Format("{0}.", pSupportedMajorVersion);
            string actualDisplayVersion = OutlookDetails.GetDisplayVersion(pApplication.Version);
            int actualMajorVersion = OutlookDetails.GetMajorVersion(pApplication.Version);

            if (pSupportedMajorVersion == 14 && 
                actualMajorVersion >= pSupportedMajorVersion)
            {
                return true;
            }

            // The trailing dot in the prefix keeps a major of 1 from matching a version such as
            // "12.0".
            if (!pApplication.Version.StartsWith(expectedVersionNumber))
            {
                MessageBox.Show(string.Format(Resources.Addin.IncorrectAddinMessage, pSupportedDisplayVersion, actualDisplayVersion),
                                Resources.Addin.IncorrectAddinCaption,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// CreateSubKey opens the key with write access, or creates it, because the helper may
        /// rewrite the value. The method returns false only when the helper had to correct the
        /// value. A null key, an exception (logged to the event log) or an already valid value all
        /// return true.
        /// </summary>
        public static bool IsValidManifestRegistrySetting(string pAddinOfficeRegistryKeyName)
        {
            string regKey = OFFICE_REGISTRY_KEY_ROOT + pAddinOfficeRegistryKeyName;
            bool result = true;

            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(regKey);
               
                if (key != null)
                {
                    result = IsValidManifestRegistrySettingHelper(key);
                    key.Close();    
                }
            }
            catch(System.Exception e)
            {
                EventLogger.WriteEntry("Error validating the addin's manifest registry setting", e);
            }

            return result;
        }

        /// <summary>
        /// Joins in 100 ms slices with no overall timeout. Between slices DoEvents pumps the UI
        /// message queue, so message boxes and calls marshalled from the shutdown thread can run
        /// here. The counter only numbers the debug log lines.
        /// </summary>
        private void WaitForShutdownThread(Thread pShutdownThread)
        {
            var count = 1;

            while (!pShutdownThread.Join(100))
            {
                Logger.Log.Debug(string.Format("Shutdown thread join iteration {0}", count));
                System.Windows.Forms.Application.DoEvents();
                count++;
            }
        }

        /// <summary>
        /// Runs on the shutdown thread. Disposal order is the transfer manager, the monitors,
        /// recovery, the exchange state, then the policy timer. Send options are serialized before
        /// the connection check, so they are saved even when the add-in is offline.
        /// </summary>
        private void ShutdownTasks()
        {
            var state = AddinState.Instance;

            //Signal the monitor thread to exit, thus avoid any interference with any subsequent operations
            Logger.Log.Info("Disposing package transfer manager");
            _transferManager.Dispose();

            //This request results in a wait, thus give time for the addin to display messages as threads unwind
            Logger.Log.Info("Disposing monitors");
            _monitorManager.Dispose();

            Logger.Log.Info("Disposing recovery system");
            _recovery.Dispose();
            
            Logger.Log.Info("Disposing exchange state timer");
            _exchangeState.Dispose();

            Logger.Log.Info("Disposing policy timer");
            ServerPolicy.Instance.Dispose();

            Logger.Log.Info("Serializing send options map");
            SendOptions.Serialize();

            // If the client is connected to a server of a different version,
            // it should not disconnect nor release its license
            if (!state.IsConnected() || state.VersionMismatch())
            {
                return;
            }

            Logger.Log.Info("Issuing disconnect web service method call");

            // Reached only when connected and the server version matches. A failed disconnect is
            // only logged; shutdown continues either way.
            var serviceInvoker = new ServiceMethodInvoker();
            var webResult = serviceInvoker.InvokeMethod(serviceInvoker.DisonnectDelegate);
            serviceInvoker.Dispose();

            if (!ServiceResult.WebServiceResultOk(webResult))
            {
                Logger.Log.Info(string.Format("Freeing client access license, {0}", webResult.GetDisplayStatus()));
                
                return;
            }

            Logger.Log.Info("Freed client access license");
        }

        /// <summary>
        /// A missing or empty value defaults to empty and is left untouched, returning true.
        /// Otherwise the value is trimmed and lower-cased only for the comparison, so
        /// "Addin.vsto|VSTOLocal " counts as valid. "Addin.vsto " becomes "Addin.vsto|vstolocal":
        /// the suffix is appended to the trimmed, original-case value. The value is then written
        /// back, a message names the key and value, and the method returns false.
        /// </summary>
        private static bool IsValidManifestRegistrySettingHelper(RegistryKey pRegKey)
        {
            var manifest = pRegKey.GetValue(MANIFEST_REGISTRY_SETTING_NAME, string.Empty).ToString();

            if (!string.IsNullOrEmpty(manifest) && !manifest.Trim().ToLower().EndsWith(VSTO_LOCAL_STRING))
            {
                manifest = manifest.Trim() + VSTO_LOCAL_STRING;
                pRegKey.SetValue(MANIFEST_REGISTRY_SETTING_NAME, manifest);

                MessageBox.Show(string.Format(Resources.Addin.ManifestRegistrySettingIncorrectMessage,
                                              pRegKey.ToString(), MANIFEST_REGISTRY_SETTING_NAME),
                                Resources.Addin.ManifestRegistrySettingIncorrectCaption);
                return false;
            }
            return true;
        }

        /// <summary>
        /// An item carrying the ignore tag is not processed: IRM permission is restored, the
        /// language and ignore tags are removed, the delivery date is reverted, and the send
        /// proceeds. Other items get package settings from the preprocessor and go to the helper.
        /// </summary>
        private void ProcessMessage(Microsoft.Office.Interop.Outlook.MailItem pMailItem, ref bool pCancel)
        {
            Logger.Log.Info(string.Format("The ItemSend event was called for email with subject \"{0}\"", pMailItem.Subject));

            var msg = new Email(pMailItem);

            if (msg.Properties.HasProperty(Properties.IgnoreEmailTag))
            {
                _securityManager.RestoreIrmPermission(msg);
                msg.Properties.RemoveProperty(Properties.DetectedLanguage);
                msg.Properties.RemoveProperty(Properties.IgnoreEmailTag);
                msg.DeliveryDate.Revert();
                return;
            }

            PackageSettings packageSettings;
            _preprocessor.GetPackageSettings(msg, out packageSettings);
            ProcessMessageHelper(msg, packageSettings, ref pCancel);
        }

        /// <summary>
        /// Three branches: a signed or encrypted mail only warns and may cancel; a mail on an
        /// allowed account is tagged for processing; a mail on a disallowed account cancels or has
        /// its attachments restored. pCancel is only ever set to true here, never cleared.
        /// </summary>
        private void ProcessMessageHelper(Email pEmail, PackageSettings pPackageSettings, ref bool pCancel)
        {
            // Storing the detected language inside the below string, delays reading 
            // the primary UI language; it is read when packaging
            var detectedLanguage = string.Empty;

            string accountType;
            var isSupportedAccountType = pEmail.IsSupportedAccountType(out accountType);

            if (_securityManager.IsSignedOrEncryptedEmail(pEmail))
            {
//                Outlook does not allow adding additional "to" recipients to signed or encrypted emails.
//                For this reason, the addin does not process such emails. However, the addin displays a message
//                if there exists a mail-attachment or if the setting CryptographicEmail is set to true.
//                This is so that a message is displayed regardless of whether a surrogate has been generated and saved prior
//                to the user having enabled encryption or signing of the email
                Logger.Log.Info("Ignoring signed/encrypted message");

                if (pEmail.Attachments.HasSurrogate() || pPackageSettings.AccountInvitation)
                {
                    OutlookMessageBox.ShowModal(Resources.Addin.UsingMailExpressWithEncryptionOrSigning,
                                                Resources.Addin.UsingMailExpressWithEncryptionOrSigningCaption,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning);
                    pCancel = true;
                }
            }
            else if (!PerformSupportedAccountCheck() || isSupportedAccountType)
            {
                var rmOn = _securityManager.IrmSupported(pEmail);

                // Processing goes ahead when IRM is off, or when it is on with a supported
                // permission; any other IRM case goes to HandleUnsupportedPermission, which may
                // cancel.
                if (!rmOn || _securityManager.IsSupportedIrmPermission(pEmail))
                {
                    // Advance the delivery date by one prior to adding a custom property
                    // The one minute timer in Recovery restores the original delivery date once
                    // all store events have taken place. Without advancing the delivery date,
                    // the package processed message will show transmission notices to the same
                    // date.
                    pEmail.DeliveryDate.Advance();
                    // The process tag marks the item, and any package GUID left on it from earlier
                    // is removed.
                    pEmail.Properties.CreateProperty(Properties.ProcessEmailTag, "true");
                    pEmail.Properties.RemoveProperty(Properties.PackageGuidTag);

                    // The setting is read first, so detection only runs while auto-detection is
                    // on; the property is written only when Detect reports success.
                    if (AutoDetectLanguage() && pEmail.Language.Detect(ref detectedLanguage))
                    {
                        pEmail.Properties.CreateProperty(Properties.DetectedLanguage, detectedLanguage);
                    }

                    // IRM is revoked only when it was on, after the tags have been written.
                    if (rmOn)
                    {
                        _securityManager.RevokeIrmPermission(pEmail);
                    }
                }
                else
                {
                    _securityManager.HandleUnsupportedPermission(pEmail, _preprocessor, pPackageSettings, ref pCancel);
                }
            }
            else
            {
                // Reached only when the account check is on and the account type is unsupported.
                // An invitation cancels first; otherwise a surrogate attachment cancels with the
                // account type in the message; otherwise the attachments are restored and the send
                // goes ahead.
                if (pPackageSettings.AccountInvitation)
                {
                    OutlookMessageBox.ShowModal(Resources.Addin.SendingInvitationWithUnsupportedAccount,
                                                Resources.Addin.UnsupportedAccountCaption,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning);
                    pCancel = true;
                }
                else if (!isSupportedAccountType && pEmail.Attachments.HasSurrogate())
                {
                    OutlookMessageBox.ShowModal(string.Format(Resources.Addin.UsingMailExpressWithUnsupportedAccount, accountType),
                                                Resources.Addin.UnsupportedAccountCaption,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Warning);
                    pCancel = true;
                }
                else
                {
                    _preprocessor.RestoreAttachments(pEmail.MailItem, pEmail, null);
                }
            }
        }

        /// <summary>
        /// Holds the settings singleton's monitor, the same lock AutoDetectLanguage takes, while
        /// copying the flag. The finally block releases the lock even if the read throws.
        /// </summary>
        private bool PerformSupportedAccountCheck()
        {
            bool supportedAccountCheck;

            Monitor.Enter(AddinSettings.Instance);
            try
            {
                supportedAccountCheck = AddinSettings.Instance.SupportedAccountCheck;
            }
            finally
            {
                Monitor.Exit(AddinSettings.Instance);
            }

            return supportedAccountCheck;
        }

        /// <summary>
        /// Works on a copy of the package folder list and warns only when an explorer is open and
        /// at least one package folder remains.
        /// </summary>
        private void CheckIfPackagesExistWhenDisabled()
        {
            var workspace = Workspace.Instance;
            var packageFolderList = workspace.GetPackageFolderListCopy();

            if (Application.Explorers.Count > 0 && packageFolderList.Count > 0)
            {
                OutlookMessageBox.ShowModal(Resources.Addin.PackagesExistMessage,
                                            Resources.Addin.PackagesExistCaption,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
            }
        }

        private void RemovePrimaryCommandBar()
        {
            // The bar is removed only while an explorer exists and after AddIn_Startup has created
            // it.
            if (Application.Explorers.Count > 0 && PrimaryCommandBar != null)
            {
                PrimaryCommandBar.Remove();
            }
        }

        private void OnApplicationExit(EventArgs e)
        {
            if (ApplicationExit != null)
            {
                ApplicationExit(this, e);
            }
        }

        /// <summary>
        /// The exchange-state timer starts before the add-in state timer.
        /// </summary>
        private void StartTimers()
        {
            //On program load, monitor outlook & server connections
            _exchangeState.StartTimer();
            AddinState.Instance.StartTimer();
        }

        /// <summary>
        /// Items that are not MailItems pass through untouched. Exceptions are logged and
        /// swallowed, so the send goes ahead unless pCancel was already set to true before the
        /// throw.
        /// </summary>
        private void Application_ItemSend(object pItem, ref bool pCancel)
        {
            Logger.Log.Info("ItemSend event handler called");

            try
            {
                var mailItem = pItem as MailItem;
                                
                if (mailItem != null)
                {
                    ProcessMessage(mailItem, ref pCancel);
                }
            }
            catch (System.Exception e)
            {
                Logger.Log.Error("Processing item in ItemSend event handler", e);
            }
        }

        /// <summary>
        /// BeginInvoke runs the work on a thread-pool thread, so the code raising StateChanged is
        /// not held up by the server calls that follow.
        /// </summary>
        private void AddinStateChanged(object sender, EventArgs e)
        {
            // Encapuslate in an anonymous method to anticipate potential synchronous invocation
            MethodInvoker invoke = new MethodInvoker(AddinStateChangedAsync);
            invoke.BeginInvoke(null, null);

        }

        /// <summary>
        /// Runs on a thread-pool thread. It updates the status and the timer interval, checks the
        /// version after a reconnect, and fetches policy only when connected without a version
        /// mismatch. SyncContext.Send then runs the ribbon, toolbar and inspector refresh on the
        /// captured thread and blocks this worker until that refresh finishes.
        /// </summary>
        private void AddinStateChangedAsync()
        {
            var ribbonInvalidator = EntityFactory.RibbonInvalidator();
            var policy = ServerPolicy.Instance;
            var state = AddinState.Instance;

            PackageViewer.UpdateGeneralStatus();

            state.UpdateTimerIntervalBasedOnCurrentState();

            // Check version if reconnected
            if (state.Reconnected())
            {
                using (var serviceInvoker = new ServiceMethodInvoker())
                {
                    serviceInvoker.InvokeMethod(serviceInvoker.CheckVersionDelegate);
                }
            }

            if (state.VersionMismatch())
            {
                Logger.Log.Error("Client / server version mismatch");
            }
            else
            {
                if (state.IsConnected())
                {
                    policy.GetPolicyFromServer();
                }
            }

            SendOrPostCallback setContext = delegate(object o)
            {
                if (ribbonInvalidator != null)
                {
                    // Invalidation deals with the connection status
                    ribbonInvalidator.InvalidateExplorerRibbonControls(null);
                    //Force invalidation to avoid problems with undo button
                    ribbonInvalidator.InvalidateInspectorRibbonControls(null);
                }

                if (PrimaryCommandBar != null)
                {
                    PrimaryCommandBar.UpdateControlState();
                }

                // Updated for undo button, send options & language menu status
                if (_inspectorManager != null)
                {
                    _inspectorManager.UpdateInspectors();
                }
            };

            // Perform the above operations on the main thread
            SyncContext.Send(setContext, null);
        }

        private void ExchangeStateChanged(object sender, EventArgs e)
        {
            // Encapuslate in an anonymous method to anticipate potential synchronous invocation
            MethodInvoker invoke = new MethodInvoker(ExchangeStateChangedAsync);
            invoke.BeginInvoke(null, null);

        }

        /// <summary>
        /// Runs on a thread-pool thread, so a slow server ping does not delay the code that raised
        /// the exchange-state event.
        /// </summary>
        private void ExchangeStateChangedAsync()
        {
            //This is a pseudo-state change, please note that when the exchange state changes,
            //the addin state also changes.
            AddinState.Instance.PingServer();
        }

        /// <summary>
        /// Other event argument types are ignored. An error count of 3 passes true to show the
        /// status button; a count of 0 passes false.
        /// </summary>
        private void TransmissionErrorCountUpdated(object sender, EventArgs e)
        {
            if (PrimaryCommandBar == null || !(e is TransmissionErrorEventArgs))
            {
                return;
            }
            var args = e as TransmissionErrorEventArgs;
            PrimaryCommandBar.DisplayStatusButton(args.ErrorCount > 0);
        }

        /// <summary>
        /// Same locking pattern as PerformSupportedAccountCheck; the flag is copied so the lock is
        /// released before detection runs.
        /// </summary>
        private bool AutoDetectLanguage()
        {
            bool autoDetection;

            Monitor.Enter(AddinSettings.Instance);
            try
            {
                autoDetection = AddinSettings.Instance.AutoDetectLanguage;
            }
            finally
            {
                Monitor.Exit(AddinSettings.Instance);
            }

            return autoDetection;
        }

        /// <summary>
        /// Handler for Application.Quit; it runs the full shutdown with a null sender and null
        /// arguments.
        /// </summary>
        private void ShutdownAddin()
        {
            AddIn_Shutdown(null, null);
        }

        /// <summary>
        /// Handler for the explorer's Close event; preferences are saved only if AddIn_Startup has
        /// created the bar.
        /// </summary>
        private void SavePrimaryCommandBarPreferences()
        {
            if (PrimaryCommandBar != null)
            {
                PrimaryCommandBar.SavePreferences();
            }
        }
    }
}
