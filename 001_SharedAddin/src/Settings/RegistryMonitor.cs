using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace SharedAddin.Settings
{
    /// <summary>
    /// Watches one registry value on a background thread and raises RegChanged when the values of
    /// its key change; GetSettingValue reads the value. When the key cannot be watched (it does not
    /// exist, or the Windows registry API is not there) Error is raised once and the watch ends.
    /// Both events are raised on the watching thread.
    /// </summary>
    internal sealed class RegistryMonitor<T>
    {
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int KEY_NOTIFY = 0x0010;
        private const int ERROR_SUCCESS = 0;

        private readonly RegistryHive _registryHive;
        private readonly string _registrySubKey;
        private readonly string _registryValueName;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private readonly object _padlock = new object();
        private Thread _monitorThread;

        public event EventHandler RegChanged;
        public event ErrorEventHandler Error;

        public RegistryMonitor(RegistryHive pRegistryHive, string pRegistrySubKey, string pRegistryValueName)
        {
            _registryHive = pRegistryHive;
            _registrySubKey = pRegistrySubKey;
            _registryValueName = pRegistryValueName;
        }

        /// <summary>
        /// Starts watching. A monitor that is already watching is left as it is.
        /// </summary>
        public void Start()
        {
            lock (_padlock)
            {
                if (_monitorThread != null)
                {
                    return;
                }

                _stopEvent.Reset();
                _monitorThread = new Thread(MonitorThread) { IsBackground = true, Name = "RegistryMonitor" };
                _monitorThread.Start();
            }
        }

        /// <summary>
        /// Stops watching and waits for the watching thread to end.
        /// </summary>
        public void Stop()
        {
            Thread monitorThread;
            lock (_padlock)
            {
                monitorThread = _monitorThread;
                _monitorThread = null;
            }

            if (monitorThread != null)
            {
                _stopEvent.Set();
                monitorThread.Join();
            }
        }

        /// <summary>
        /// Reads the watched value and converts it to T.
        /// </summary>
        /// <returns>False when the key or value is missing or cannot be converted; pValue is then
        /// T's default.</returns>
        public bool GetSettingValue(out T pValue)
        {
            pValue = default(T);
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(_registryHive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(_registrySubKey, false))
                {
                    object value = key == null ? null : key.GetValue(_registryValueName);
                    if (value == null)
                    {
                        return false;
                    }

                    pValue = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void MonitorThread()
        {
            try
            {
                WatchKey();
            }
            catch (Exception ex)
            {
                // Where advapi32 is missing the P/Invoke throws (DllNotFoundException,
                // EntryPointNotFoundException); the watch is reported as failed.
                OnError(ex);
            }
        }

        private void WatchKey()
        {
            IntPtr registryKey;
            // The predefined hive handles are the RegistryHive values, sign-extended like HKEY.
            int result = NativeMethods.RegOpenKeyEx(new IntPtr((int)_registryHive), _registrySubKey, 0,
                                                    KEY_QUERY_VALUE | KEY_NOTIFY, out registryKey);
            if (result != ERROR_SUCCESS)
            {
                throw new Win32Exception(result);
            }

            try
            {
                using (var changedEvent = new AutoResetEvent(false))
                {
                    var waitHandles = new WaitHandle[] { _stopEvent, changedEvent };

                    while (true)
                    {
                        // The notification is one-shot, so it is registered again before every wait.
                        result = NativeMethods.RegNotifyChangeKeyValue(registryKey, false, RegChangeNotifyFilter.Value,
                                                                       changedEvent.SafeWaitHandle.DangerousGetHandle(), true);
                        if (result != ERROR_SUCCESS)
                        {
                            throw new Win32Exception(result);
                        }

                        if (WaitHandle.WaitAny(waitHandles) == 0)
                        {
                            break;
                        }

                        OnRegChanged();
                    }
                }
            }
            finally
            {
                NativeMethods.RegCloseKey(registryKey);
            }
        }

        private void OnRegChanged()
        {
            EventHandler handler = RegChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnError(Exception pException)
        {
            ErrorEventHandler handler = Error;
            if (handler != null)
            {
                handler(this, new ErrorEventArgs(pException));
            }
        }
    }
}
