using System;
using System.Collections.Specialized;
using System.Net;
using System.ServiceModel;
using SharedAddin.GUI.Forms;
using SharedAddin.Log;
using SharedAddin.Settings;
using SharedAddin.Util;
using Uri = System.Uri;

namespace SharedAddin.Services
{
    //Generic class that implements a service client using the specified service client and interface types.
    //  Used to provide safer access to the client and increase timeouts automatically under heavy load.
    internal sealed class ServiceClient<TClient, TInterface> : IDisposable
            where TClient : ClientBase<TInterface>
            where TInterface : class
    {
        private readonly System.Text.Encoding TEXT_ENCODING = System.Text.Encoding.UTF8;
        private const WSMessageEncoding MESSAGE_ENCODING = WSMessageEncoding.Text;
        private const TransferMode TRANSFER_MODE = TransferMode.Buffered;
        private const int MAX_MESSAGE_SIZE = int.MaxValue;
        private const int DEFAULT_PORT = 443;
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _host = string.Empty;
        private int _port = DEFAULT_PORT;
        private HttpProxyCredentialType _proxyCredentialType;
        private TimeSpan? _overridingTimeout;
        private LOGIN_TYPE _loginType;
        private long _maxRecievedMessageSize;
        private long _maxBufferPoolSize;
        private int _maxBufferSize;
        private int _maxStringContentLength;
        private bool _settingsUpdated;
        private bool _useDefaultWebProxy;
        private bool _testing;
        private string _servicePrincipalName;
        private string _serviceUrl;
        private TimeSpan _communicationTimeout;
        private static TimeSpan _globalTimeout;

        public ClientBase<TInterface> Client
        {
            get;
            private set;
        }

        //Class constructor.
        public ServiceClient(TimeSpan? pCommunicationTimeout, string pServiceUrl)
        {
            Initialize(pServiceUrl, pCommunicationTimeout, false);
        }

        //Class constructor.
        public ServiceClient(string pHost, int pPort, LOGIN_TYPE pLoginType, string pUserName, string pPassword,
                        TimeSpan? pCommunicationTimeout, string pServiceUrl)
        {
            _host = pHost;
            _port = pPort;
            _loginType = pLoginType;
            _username = pUserName;
            _password = pPassword;

            Initialize(pServiceUrl, pCommunicationTimeout, true);
        }

        /// <summary>
        /// The global timeout is read once per closed generic type, so a later change to the
        /// settings timeout does not affect it.
        /// </summary>
        static ServiceClient()
        {
            AddinSettings settings = AddinSettings.Instance;

            lock (settings)
            {
                _globalTimeout = ParseCommunicationTimeout(settings.CommunicationTimeout);
            }
        }

        //Interface implementation.
        /// <summary>
        /// Critical cleanup
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        //Closes the client proxy if it has been allocated.
        public void Close()
        {
            try
            {
                // Only an active client is closed and nulled. A faulted client stays assigned until
                // Ensure aborts and replaces it.
                if (Client != null && CommunicationStateActive(Client.State))
                {
                    Client.Close();
                    // If Close throws, this assignment is skipped and the catch below aborts the
                    // client instead.
                    Client = null;
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Closing service client", e);
                Abort();
            }
        }

        //Closes the client proxy forcibly.
        public void Abort()
        {
            try
            {
                if (Client != null)
                {
                    Client.Abort();
                    Client = null;
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Aborting service client", e);
            }
        }

        //Ensures that an open suitable client is available.
        public bool Ensure()
        {
            // Testing instances keep the host, port and credentials passed to the constructor, so
            // settings changes never rebuild them.
            if (!_testing)
            {
                //Sync (refresh) in the connection settings, if changed.
                if (SettingsUpdated())
                {
                    // Settings are reloaded before Close, so that the client provisioned below
                    // uses the new values.
                    GetConnectionSettings(_testing);
                    Close();
                }
            }

            //A faulted client cannot be reused, so it is aborted and replaced below.
            if (Client != null && Client.State == CommunicationState.Faulted)
            {
                Abort();
            }

            //Allocate a client if none exists or the connection is closed.
            if (Client == null || Client.State == CommunicationState.Closed)
            {
                ProvisionClient();
                return true;
            }

            return false;

        }

        //Tests whether a connection to the server specified in the connection settings can be made.
        // Used when adding the server during setup.
        public static bool TestServerHost(string pTemplate, string pHost, int pPort)
        {
            try
            {
                // This only checks that the resulting URI parses. No connection is attempted.
                Uri serverHost = new Uri(ConstructServiceUri(pTemplate, pHost, pPort));
                return true;
            }
            catch (Exception e)
            {
                Logger.Log.Error("Server host test unsuccessful", e);
                return false;
            }
        }

        //Increases (doubles) the maximum allowed message size.
        public void IncreaseMaxMessageSize()
        {
            AddinSettings settings = AddinSettings.Instance;
            int size;

            lock (settings)
            {
                // Doubling is based on MaxStringContentLength, and the result is written to all
                // three limits so they stay equal. The doubling is done in long arithmetic, so it
                // cannot wrap negative before the comparison.
                size = (int)Math.Min(MAX_MESSAGE_SIZE, settings.MaxStringContentLength * 2L);
                settings.MaxBufferSize = size;
                settings.MaxReceivedMessageSize = size;
                settings.MaxStringContentLength = size;
            }

            // The new sizes take effect only when Ensure sees the flag, reloads the settings and
            // closes the current client.
            SetSettingsUpdated(true);
        }

        //Increases the communication timeout periods to accommodate a lengthy server response.
        public void AdjustCommunicationTimeout(bool pTimeoutOccurred)
        {
            if (Addin.ApplicationExiting.WaitOne(0, false))
            {
                Logger.Log.Info("Adjusting communication timeout during shutdown phase");

                // During shutdown every timeout drops to one second, globally as well, so pending
                // calls fail fast instead of holding up exit.
                TimeSpan timeout = new TimeSpan(0, 0, 1);

                // lock(this) protects the static _globalTimeout only per instance, so two
                // instances can update it at the same time.
                lock (this)
                {
                    _globalTimeout = timeout;
                    _communicationTimeout = timeout;
                }

                // The client is aborted rather than closed so a graceful close cannot wait out the
                // old timeout. Ensure then builds a new one with the new values.
                Abort();

                return;
            }

            if (IncreaseCommunicationTimeout(pTimeoutOccurred))
            {
                // The binding timeouts are fixed when the client is provisioned. The client is
                // aborted so that the next Ensure recreates it with the raised timeout.
                Abort();
            }
        }

        //Performs initial configuration.
        private void Initialize(string pServiceUrl, TimeSpan? pTimeout, bool pTesting)
        {
            // The handlers are subscribed but never removed, so the static events keep this
            // instance alive.
            GeneralConfiguration.SettingsChanged += GeneralConfiguration_SettingsChanged;
            Addin.ApplicationExit += Addin_ApplicationExit;

            _testing = pTesting;
            _serviceUrl = pServiceUrl;
            // A non-null timeout is used in place of the global one and is scaled independently
            // from it.
            _overridingTimeout =  pTimeout ;

            GetConnectionSettings(pTesting);
            SetCommunicationTimeoutDefault();
            ProvisionClient();
        }

        //Creates a new client proxy instance with the relevant connection settings.
        private void ProvisionClient()
        {
            try
            {
                BasicHttpBinding httpBinding = CreateHttpBinding(_loginType);
                Uri serviceAddress = new Uri(ConstructServiceUri(_serviceUrl, _host, _port));
                EndpointAddress endpointAddress = CreateEndpointAddress(serviceAddress, _loginType);

                // TClient must expose a public (Binding, EndpointAddress) constructor. If creation
                // fails, the exception is logged and Client keeps its previous value.
                TClient remoteClient = Activator.CreateInstance(typeof(TClient), httpBinding, endpointAddress) as TClient;

                Client = remoteClient;

                //Set the relevant credentials appropriate for the login type.
                if (_loginType == LOGIN_TYPE.MANUAL)
                {
                    Client.ClientCredentials.UserName.UserName = _username;
                    Client.ClientCredentials.UserName.Password = _password;
                }
            }
            catch (Exception e)
            {
                Log.Logger.Log.Error("Provisioning service client", e);
            }
        }

        //Creates a HTTP binding instance with the relevant connection settings.
        private BasicHttpBinding CreateHttpBinding(LOGIN_TYPE pLoginType)
        {
            BasicHttpBinding httpBinding = new BasicHttpBinding
            {
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxReceivedMessageSize = _maxRecievedMessageSize,
                MaxBufferPoolSize = _maxBufferPoolSize,
                MaxBufferSize = _maxBufferSize,
                CloseTimeout = _communicationTimeout,
                OpenTimeout = _communicationTimeout,
                ReceiveTimeout = _communicationTimeout,
                SendTimeout = _communicationTimeout,
                UseDefaultWebProxy = _useDefaultWebProxy,
                MessageEncoding = MESSAGE_ENCODING,
                TextEncoding = TEXT_ENCODING,
                TransferMode = TRANSFER_MODE
            };

            //SSL encryption (HTTPS).
            httpBinding.Security.Mode = BasicHttpSecurityMode.Transport;

            // The proxy credential type comes from the settings for every login type.
            httpBinding.Security.Transport.ProxyCredentialType = _proxyCredentialType;

            httpBinding.ReaderQuotas.MaxStringContentLength = _maxStringContentLength;

            // Credential type is based on login type being used.
            if (pLoginType == LOGIN_TYPE.WINDOWS)
            {
                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
            else
            {
                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                httpBinding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
            }
            
            return httpBinding;
        }

        //Creates a endpoint address instance with the relevant connection settings.
        private EndpointAddress CreateEndpointAddress(Uri pServiceAddress, LOGIN_TYPE pLoginType)
        {
            EndpointAddress endpointAddress;

            // SPN tweaking only for domain logons
            if (pLoginType == LOGIN_TYPE.WINDOWS)
            {
                // We have to update the cache since that's the source of truth for HTTP authentication.
                UpdateSpnCacheEntry(pServiceAddress, _servicePrincipalName);

                // We also need to make sure that the SPN is assigned on the address for NTLM implicit auth.
                EndpointIdentity endpointIdentity = EndpointIdentity.CreateSpnIdentity(_servicePrincipalName);
                endpointAddress = new EndpointAddress(pServiceAddress, endpointIdentity);
            }
            else
            {
                endpointAddress = new EndpointAddress(pServiceAddress);
            }
            
            return endpointAddress;
        }

        //Updates the SPN cache entry for the service address.
        private void UpdateSpnCacheEntry(Uri pServiceAddress, string pServicePrincipalName)
        {
            // This is how we ensure the service client actually sends the SPN.
            StringDictionary spnCache = AuthenticationManager.CustomTargetNameDictionary;
            // The cache is keyed by the exact original address string. An existing entry is
            // overwritten, and a missing key is added.
            string key = pServiceAddress.OriginalString;

            // CustomTargetNameDictionary is not synchronized, so lock when updating.
            lock (spnCache.SyncRoot)
            {
                // Make sure that CustomTargetNameDictionary is updated with the right SPN
                // for the service address, or else WCF HTTP will not send the SPN correctly.
                spnCache[key] = pServicePrincipalName;
            }
        }

        //Retrieves connection settings from user settings and ProgramData configuration, e.g., host and port.
        private void GetConnectionSettings(bool pTesting)
        {
            AddinSettings currentSettings = AddinSettings.Instance;

            lock (currentSettings)
            {
                // Host, port, login type and credentials are taken from the constructor when
                // testing and are never overwritten here. Limits, proxy and SPN still come from
                // the settings.
                if (!pTesting) //Skip when called from the configuration wizard testing the server availability.
                {
                    _host = currentSettings.Host;
                    _port = currentSettings.Port;
                    _loginType = currentSettings.LoginType;

                    // The stored credentials are encrypted and are unprotected only into these
                    // fields.
                    _username = Encryption.Unprotect(currentSettings.Username);
                    _password = Encryption.Unprotect(currentSettings.Password);
                }

                _servicePrincipalName = currentSettings.ServicePrincipalName;

                _proxyCredentialType = currentSettings.HttpProxyCredentialType;
                _maxRecievedMessageSize = currentSettings.MaxReceivedMessageSize;
                _maxBufferPoolSize = currentSettings.MaxBufferPoolSize;
                _maxBufferSize = currentSettings.MaxBufferSize;
                _maxStringContentLength = currentSettings.MaxStringContentLength;
                // Any positive setting enables the default web proxy. Zero or a negative value
                // disables it.
                _useDefaultWebProxy = (currentSettings.UseDefaultWebProxy > 0);
            }
        }

        //Constructs a URI for the service based on the specified template, host name and port.
        private static string ConstructServiceUri(string pTemplate, string pHost, int pPort)
        {
            // pTemplate must contain a {0} placeholder, which receives the combined host and port.
            string Uri = Util.Uri.Combine(pHost, pPort);
            return string.Format(pTemplate, Uri);
        }

        //Sets the communication timeout based on the global (config) or overriding (testing) settings.
        private void SetCommunicationTimeoutDefault()
        {
            lock (this)
            {
                _communicationTimeout = !_overridingTimeout.HasValue ? _globalTimeout : _overridingTimeout.Value;
            }
        }

        //Parses the configured timeout string.
        private static TimeSpan ParseCommunicationTimeout(string pTimeout)
        {
            // The default is one minute. It is used whenever the string does not have exactly
            // three colon-separated parts, or when a part fails to parse.
            int hours = 0;
            int minutes = 1;
            int seconds = 0;

            try
            {
                string[] chunks = pTimeout.Split(':');
                
                if (chunks.Length == 3)
                {
                    // If a later part fails to parse, the values already parsed are kept, so
                    // "2:x:5" yields 2 hours, 1 minute and 0 seconds. A null string is caught and
                    // logged, which also leaves the one-minute default.
                    hours = int.Parse(chunks[0]);
                    minutes = int.Parse(chunks[1]);
                    seconds = int.Parse(chunks[2]);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Parsing communication timeout", e);
            }

            TimeSpan timeout = new TimeSpan(hours, minutes, seconds);

            return timeout;
        }

        //Increments the communication timeout possibly having been updated previously by another thread.
        private bool IncreaseCommunicationTimeout(bool pTimeoutOccurred)
        {
            //Increase local timeout for testing.
            if (_overridingTimeout.HasValue)
            {
                // A per-instance override is doubled on its own and never touches the static
                // global timeout shared by all instances.
                return DoubleTimeout(ref _communicationTimeout, false, pTimeoutOccurred);
            }

            //Adjust a possibly updated global timeout.
            lock (this)
            {
                // If another instance already raised the shared global timeout, this instance
                // adopts it without doubling again. DoubleTimeout is reached only when the global
                // value is not ahead.
                if (_globalTimeout > _communicationTimeout //Apply updated global timeout.
                    || DoubleTimeout(ref _globalTimeout, true, pTimeoutOccurred)) //Increase global timeout.
                {
                    _communicationTimeout = _globalTimeout;
                    return true;
                }
                return false;
            }
        }

        //Doubles the specified timeout given that this operation can be represented.
        private bool DoubleTimeout(ref TimeSpan pTimeout, bool pGlobalTimeout, bool pTimeoutOccurred)
        {
            double timeoutMs = pTimeout.TotalMilliseconds;

            // The cap reuses MAX_MESSAGE_SIZE as a millisecond limit, about 24.8 days. Doubling
            // happens only when a timeout actually occurred and the value is still below that cap.
            if (pTimeoutOccurred && timeoutMs < MAX_MESSAGE_SIZE)
            {
                // This compares the value against the headroom left, so t + t cannot pass
                // int.MaxValue. For example, 1.5e9 ms is larger than the 0.65e9 ms of headroom, so
                // it is clamped to the cap rather than doubled.
                if (timeoutMs > (MAX_MESSAGE_SIZE - timeoutMs))
                {
                    pTimeout = new TimeSpan(0, 0, 0, 0, MAX_MESSAGE_SIZE);
                }
                else
                {
                    pTimeout = pTimeout.Add(pTimeout);
                }

                string format = pGlobalTimeout ? "Increasing global communication timeout to \"{0}\"" :
                                                    "Increasing communication timeout to \"{0}\"";
                Logger.Log.Info(string.Format(format, pTimeout));
                return true;
            }

            return false;
        }

        //Determines whether the specified communication or channel state implies that it is active.
        private bool CommunicationStateActive(CommunicationState pCommunicationState)
        {
            // Created counts as active, so a client that was provisioned but never opened is still
            // closed explicitly.
            return (pCommunicationState == CommunicationState.Opened
                        || pCommunicationState == CommunicationState.Opening
                        || pCommunicationState == CommunicationState.Created);
        }

        //Addin application exiting.
        private void Addin_ApplicationExit(object sender, EventArgs e)
        {
            Logger.Log.Debug("Application exiting, aborting connection");
            Abort();
        }

        //Settings affecting the service client have been changed.
        private void GeneralConfiguration_SettingsChanged(object sender, EventArgs e)
        {
            SetSettingsUpdated(true);
        }

        //Sets the flag indicating that settings affecting the service client have been changed.
        private void SetSettingsUpdated(bool pUpdated)
        {
            lock (this)
            {
                _settingsUpdated = pUpdated;
            }
        }

        //Determines whether settings affecting the service client have been changed, and if so clears the flag.
        private bool SettingsUpdated()
        {
            // The flag is read and cleared under one lock, so only one caller observes each
            // change.
            bool updated = false;

            lock (this)
            {
                updated = _settingsUpdated;
                if (_settingsUpdated)
                {
                    _settingsUpdated = false;
                }
            }

            return updated;
        }
    }
}
