/*
 * P/Invoke declarations into user32, advapi32 and uxtheme for finding, reparenting and inspecting
 * windows, watching registry keys and theming a window. The registry calls fit together as open a
 * key, request change notification on it, then close the handle; callers must check the raw return
 * codes themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace SharedAddin;
internal static class NativeMethods
{
    /// <summary>
    /// Values follow the Win32 GW_* constants in order, HWNDFIRST 0 through ENABLEDPOPUP 6, so
    /// GetWindow receives them unchanged.
    /// </summary>
    public enum GET_WINDOW_CMD
    {
        HWNDFIRST,
        HWNDLAST,
        HWNDNEXT,
        HWNDPREV,
        OWNER,
        CHILD,
        ENABLEDPOPUP
    }

    [DllImport("user32.dll", EntryPoint = "FindWindowW")]
    internal static extern IntPtr FindWindowW([In][MarshalAs(UnmanagedType.LPWStr)] string lpClassName, [In][MarshalAs(UnmanagedType.LPWStr)] string lpWindowName);
    [DllImport("user32.dll", EntryPoint = "FindWindowExW")]
    internal static extern IntPtr FindWindowExW([In] IntPtr parentHandle, [In] IntPtr childAfter, [In][MarshalAs(UnmanagedType.LPWStr)] string lpClassName, [In][MarshalAs(UnmanagedType.LPWStr)] string lpWindowTitle);
    [DllImport("user32.dll", EntryPoint = "SetParent")]
    internal static extern IntPtr SetParent([In] IntPtr hWndChild, [In] IntPtr hWndNewParent);
    /// <summary>
    /// Fills the StringBuilder with at most nMaxCount characters including the terminator and
    /// returns the count copied, or 0 on failure.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetClassName", SetLastError = true)]
    internal static extern int GetClassName([In] IntPtr hWnd, [Out] System.Text.StringBuilder lpClassName, [In] int nMaxCount);
    [DllImport("user32.dll", EntryPoint = "GetWindow", SetLastError = true)]
    internal static extern IntPtr GetWindow([In] IntPtr hWnd, [In] GET_WINDOW_CMD uCmd);
    /// <summary>
    /// Returns a Win32 error code, 0 on success, instead of setting the last error.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
    internal static extern int RegOpenKeyEx([In] IntPtr hKey, [In] string subKey, [In] uint options, [In] int samDesired, out IntPtr phkResult);
    /// <summary>
    /// When fAsynchronous is true, hEvent must be a valid event, signalled when a change matching
    /// the filter occurs.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "RegNotifyChangeKeyValue", SetLastError = true)]
    internal static extern int RegNotifyChangeKeyValue([In] IntPtr hKey, [In] bool bWatchSubtree, [In] Settings.RegChangeNotifyFilter dwNotifyFilter, [In] IntPtr hEvent, [In] bool fAsynchronous);
    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
    internal static extern int RegCloseKey([In] IntPtr hKey);
    /// <summary>
    /// Returns an HRESULT, 0 (S_OK) on success.
    /// </summary>
    [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
    internal static extern int SetWindowTheme([In] IntPtr hWnd, [In] string pszSubAppName, [In] string pszSubIdList);
}
