/*
 * Keeps named IICAPSettings objects in a dictionary guarded by a lock, so ICAPClient can look
 * settings up by profile name. Names are case-sensitive keys. Setting an existing name replaces
 * it, getting an unknown name writes a trace line and returns null, and removing returns whether
 * the name was present.
 */
using System.Collections.Generic;
using System.Diagnostics;
namespace TELSALIA.ICAP.Client.Impl
{
    class ICAPProfileManager : IProfileManager
    {
        static IProfileManager _manager = null;
        private IDictionary<string, IICAPSettings> _profileList = new Dictionary<string, IICAPSettings>();
        
        /// <summary>
        /// Returns one static instance created on first call; ICAPClient builds its own manager
        /// instead of using it.
        /// </summary>
        public IProfileManager getManager()
        {
            lock (this)
            {
                if (_manager == null)
                {
                    _manager = new ICAPProfileManager();
                }
            }
            return _manager;
        }

        public void SetConfigurationProfile(string ProfileName, IICAPSettings settings)
        {
            lock (this)
            {
                _profileList[ProfileName] = settings;
            }
        }
        public IICAPSettings GetConfigurationProfile(string ProfileName)
        {
            lock (this)
            {
                try
                {
                    // A missing key throws KeyNotFoundException, caught so the caller gets null; a
                    // null name throws ArgumentNullException, which is not caught.
                    return _profileList[ProfileName];
                }
                catch (KeyNotFoundException ex)
                {
                    Trace.WriteLine(string.Format("Failed to get supplied profile '{0}' from dictionary ({1})", ProfileName, ex.ToString()));
                }
                return null;
            }
        }
        public bool RemoveConfigurationProfile(string ProfileName)
        {
            lock (this)
            {
                try
                {
                    return _profileList.Remove(ProfileName);
                }
                catch (KeyNotFoundException ex)
                {
                    Trace.WriteLine(string.Format("Failed to remove supplied profile '{0}' from dictionary ({1})", ProfileName, ex.ToString()));
                }
                return false;
            }
        }
    }
}
