using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using SharedAddin.Entity;
using SharedAddin.Extensions;
using SharedAddin.Log;
using SharedAddin.Services;
using SharedAddin.Util;

namespace SharedAddin.Settings
{
    /// <summary>
    /// Process-wide holder of the current sending policy. It loads the policy from the local cache
    /// or the server, keeps the cached file tied to a digest in the registry, and raises
    /// PolicyLoaded once and PolicyChanged on every change.
    /// </summary>
    public class ServerPolicy : IDisposable
    {
        public delegate void PolicyChangedEventHandler(Object sender, EventArgs e);

        public delegate void PolicyLoadedEventHandler(Object sender, EventArgs e);

        private const string POLICY_DIGEST_REGISTRY_SETTING_NAME = "PolicyDigest";
        private const string POLICY_FILE_NAME = "cached.policy";
        private const int POLICY_TIMER_INTERVAL = 300000;

        /// <summary>
        /// The singleton instance of ServerPolicy class
        /// </summary>
        private static volatile ServerPolicy _instance;

        /// <summary>
        /// Padlock used by Singleton implementation
        /// </summary>
        private static readonly object _padlock = new object();

        private readonly WaitableTimer _policyTimer;
        private readonly AddinState _addinState;
        private bool _policyLoaded;

        /// <summary>
        /// simple constructor.
        /// </summary>
        public ServerPolicy()
        {
            Settings = new PolicySettings(POLICY_FILE_NAME);
            _addinState = AddinState.Instance;
            // AutoReset is off, so the timer fires once and the Elapsed handler restarts it after
            // each fetch. A slow server call therefore delays the next fetch instead of
            // overlapping with it. 300000 ms is 5 minutes.
            _policyTimer = new WaitableTimer
                {
                    Interval = POLICY_TIMER_INTERVAL,
                    AutoReset = false,
                    Enabled = true
                };
            _policyTimer.Elapsed += _policyTimer_Elapsed;
        }

        /// <summary>
        /// Returns the singleton instance of ServerPolicy class
        /// </summary>
        public static ServerPolicy Instance
        {
            get
            {
                //Instantiate the singleton the first time is needed
                if (_instance == null)
                {
                    // Double-checked locking on a volatile field lets only one instance be created
                    // even with concurrent first calls, and takes no lock after that.
                    lock (_padlock)
                    {
                        if (_instance == null)
                            _instance = new ServerPolicy();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gets the current policy settings instance.
        /// </summary>
        /// <value>
        /// The policy settings instance.
        /// </value>
        public PolicySettings Settings { get; private set; }

        public void Dispose()
        {
            _policyTimer.Dispose();
        }

        public event PolicyChangedEventHandler PolicyChanged;
        public event PolicyLoadedEventHandler PolicyLoaded;

        /// <summary>
        /// Raises the policy changed event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPolicyChanged(EventArgs e)
        {
            Logger.Log.Info("The policy has changed");
            if (PolicyChanged != null)
                PolicyChanged(this, e);
        }

        /// <summary>
        /// Raises the policy loaded event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnPolicyLoaded(EventArgs e)
        {
            // The flag is tested and set under the lock so PolicyLoaded fires at most once per
            // instance, whether the cache or the server gets there first. Later loads are silent.
            var loaded = false;
            lock (this)
            {
                if (!_policyLoaded)
                {
                    _policyLoaded = true;
                    loaded = true;
                }
            }
            // The flag is set even when nobody is subscribed, so a listener attached after the
            // first load never receives PolicyLoaded.
            if (loaded && (PolicyLoaded != null))
            {
                Logger.Log.Info("The policy has been loaded");
                PolicyLoaded(this, e);
            }
        }

        /// <summary>
        /// The timer is restarted only after GetPolicyFromServer returns; an exception thrown out
        /// of the fetch would stop further polling.
        /// </summary>
        private void _policyTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            GetPolicyFromServer();
            _policyTimer.Start();
        }

        /// <summary>
        /// Recalculates (if exists) the current digest of the cached policy.
        /// </summary>
        /// <returns>
        /// The cached policy digest.
        /// </returns>
        private string ComputeCachedPolicyDigest()
        {
            // An empty string means there is no cached file, and that cannot equal any stored
            // digest produced from real file contents.
            var policyDigest = String.Empty;
            if (File.Exists(Settings.PolicyPath))
            {
                using (HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider())
                {
                    using (Stream policyData = new FileStream(Settings.PolicyPath, FileMode.Open, FileAccess.Read))
                    {
                        byte[] checksum = hashAlgorithm.ComputeHash(policyData);
                        // BitConverter gives uppercase hex pairs joined by dashes; the stored
                        // digest is compared to it as a plain string, so both sides must use this
                        // same format.
                        policyDigest = BitConverter.ToString(checksum);
                    }
                }
            }
            return policyDigest;
        }

        /// <summary>
        /// Stores the cached policy digest in the windows registry.
        /// </summary>
        /// <param name="pDigest">The digest to store.</param>
        private void StoreCachedPolicyDigest(String pDigest)
        {
            try
            {
                RegistryKey addinKey = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey);
                // The digest is kept encrypted so the registry value cannot simply be replaced by
                // the hash of a hand-edited cache file.
                var encryptedDigest = Encryption.Protect(pDigest);
                if (addinKey != null)
                {
                    addinKey.SetValue(POLICY_DIGEST_REGISTRY_SETTING_NAME, encryptedDigest);
                    addinKey.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Storing cached policy digest", e);
            }
        }

        /// <summary>
        /// Gets the cached policy digest from the windows registry.
        /// </summary>
        /// <returns>
        /// The cached policy digest read.
        /// </returns>
        private string LoadCachedPolicyDigest()
        {
            var recalculatedDigest = String.Empty;
            var encryptedDigest = String.Empty;
            try
            {
                RegistryKey addinKey = Registry.CurrentUser.CreateSubKey(AddinSettings.RegistrySettingsKey);
                if (addinKey != null)
                {
                    // A missing value reads as an empty string. Decryption failures are caught
                    // below and also give an empty result, which then fails to match any real
                    // digest.
                    encryptedDigest = addinKey.GetValue(POLICY_DIGEST_REGISTRY_SETTING_NAME, String.Empty).ToString();
                    recalculatedDigest = Encryption.Unprotect(encryptedDigest);
                    addinKey.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Getting cached policy digest", e);
            }
            return recalculatedDigest;
        }

        /// <summary>
        /// Handles the GetPolicy result from the MainService proxy.
        /// </summary>
        /// <param name="pResult">
        /// The result of invoking GetPolicyMobile method.
        /// </param>
        /// <param name="pPolicySettings">
        /// The policy settings.
        /// </param>
        private void HandleGetPolicyResult(ServiceResult pResult, PolicySettings pPolicySettings)
        {
            if (ServiceResult.WebServiceResultOk(pResult))
            {
                Logger.Log.Debug("Obtained policy from server");
                UpdatePolicy(pPolicySettings);
                OnPolicyLoaded(null);
            }
            else
                Logger.Log.Info("Could not obtain policy from server");
        }

        private void UpdatePolicy(PolicySettings pPolicySettings)
        {
            //Update current policy settings
            bool policyChanged = false;
            PolicySettings serverSettings = null;
            lock (this)
            {
                // The file is also rewritten when it has been deleted, even if the rules are
                // unchanged, so the cache and its digest come back.
                if ((!Settings.Equals(pPolicySettings)) || (!Settings.PolicyFileExists()))
                {
                    policyChanged = true;
                    Settings.ApplySettings(pPolicySettings);
                    // Takes a snapshot under the lock so the file is written from a consistent
                    // copy while Settings may change again on another thread.
                    serverSettings = new PolicySettings(Settings);
                }
            }
            if (policyChanged)
            {
                // Writing the file and storing its digest run together on the add-in's
                // synchronization context, keeping the pair in step. Send blocks until they
                // finish, so PolicyChanged is raised only after the new cache and digest are
                // stored.
                Addin.SyncContext.Send(delegate
                    {
                        serverSettings.Serialize();
                        String cachedPolicyDigest = ComputeCachedPolicyDigest();
                        StoreCachedPolicyDigest(cachedPolicyDigest);
                    }, null);
                OnPolicyChanged(null);
            }
        }

        /// <summary>
        /// Gets the Policy from the server.
        /// </summary>
        public void GetPolicyFromServer()
        {
            if (_addinState.IsConnected() && (!_addinState.VersionMismatch()))
            {
                //Create a new policy settings object
                var srvMethInvoker = new ServiceMethodInvoker();
                var policySettings = new PolicySettings();
                ServiceResult result = srvMethInvoker.InvokeMethod(srvMethInvoker.GetPolicyDelegate, policySettings);
                // Dispose is reached only when InvokeMethod returns; an exception from it would
                // skip it.
                srvMethInvoker.Dispose();
                HandleGetPolicyResult(result, policySettings);
            }
        }

        /// <summary>
        /// Gets the cached policy.
        /// </summary>
        public void GetCachedPolicy()
        {
            if (File.Exists(Settings.PolicyPath))
            {
                String recalculatedDigest = ComputeCachedPolicyDigest();
                String storedDigest = LoadCachedPolicyDigest();

                // The cache is applied only when its current hash equals the stored digest; an
                // edited file, or a missing or unreadable registry value, leaves the built-in
                // defaults in place.
                if (storedDigest.Equals(recalculatedDigest))
                {
                    if (Settings.Deserialize())
                    {
                        Logger.Log.Info("Obtained cached policy");
                        OnPolicyLoaded(null);
                    }
                }
                else
                    Logger.Log.Info("Cached policy digest mismatch");
            }
        }
    }
}
