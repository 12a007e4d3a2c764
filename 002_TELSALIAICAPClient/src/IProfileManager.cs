/*
 * Declares a COM-visible store of IICAPSettings keyed by profile name, with set, get and remove
 * operations.
 */
using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client
{
    [ComVisible(true)]
    public interface IProfileManager
    {
        IProfileManager getManager();
        void SetConfigurationProfile(string ProfileName, IICAPSettings settings);
        IICAPSettings GetConfigurationProfile(string ProfileName);
        bool RemoveConfigurationProfile(string ProfileName);

    }
}
