using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TELSALIA.ICAP.Client {
    /// <summary>
    /// Dual interface so COM callers can bind either early through the vtable or late through
    /// IDispatch; this GUID must stay fixed for registered callers to keep working.
    /// </summary>
    [Guid("DD95448D-7796-44FC-B2BE-F0DD0A0BD44F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IICAPClient {
        /// <summary>
        /// Scans a file using ICAP.
        /// </summary>
        /// <param name="filePath">Path to the file to scan.</param>
        /// <param name="settings">Settings to use when scanning the file.</param>
        /// <returns>An <see cref="IICAPResponse"/> indicating the results of the scan.</returns>
        IICAPResponse CheckFile(string filePath, IICAPSettings settings);

        /// <summary>
        /// Scans the given file stream using ICAP.
        /// </summary>
        /// <param name="fileStream">File stream to scan.</param>
        /// <param name="settings">Settings to use when scanning the file.</param>
        /// <returns>An <see cref="IICAPResponse"/> indicating the results of the scan.</returns>
        IICAPResponse CheckFile(Stream fileStream, IICAPSettings settings);

        /// <summary>
        /// Scans the given file contents using ICAP.
        /// </summary>
        /// <param name="fileContents">File contents to scan.</param>
        /// <param name="settings">Settings to use when scanning the file.</param>
        /// <returns>An <see cref="IICAPResponse"/> indicating the results of the scan.</returns>
        IICAPResponse CheckFile(byte[] fileContents, IICAPSettings settings);

        /// <summary>
        /// Performs an ICAP REQMOD on a file.
        /// </summary>
        /// <param name="filePath">path to the file.</param>
        /// <param name="settings">Settings to use when performing the REQMOD.</param>
        /// <returns>An <see cref="IICAPResponse"/> indicating the results of the scan.</returns>
        IICAPResponse Reqmod(string filePath, IICAPSettings settings);

        /// <summary>
        /// Performs an ICAP REQMOD on a file.
        /// </summary>
        /// <param name="filePath">path to the file.</param>
        /// <param name="profileName">Name of the profile to use when performing the REQMOD.</param>
        /// <returns>An <see cref="IICAPResponse"/> indicating the results of the scan.</returns>
        IICAPResponse Reqmod(string filePath, string profileName);
        /// <summary>
        /// The profile-name overloads take their settings from a stored profile rather than from a
        /// settings object passed in.
        /// </summary>
        IICAPResponse Reqmod(byte[] fileContents, string profileName);
        IICAPResponse Reqmod(Stream fileStream, string profileName);
        IICAPResponse Reqmod(byte[] fileContents, IICAPSettings settings);
        IICAPResponse Reqmod(Stream fileStream, IICAPSettings settings);
        /// <summary>
        /// Respmod overloads mirror the Reqmod set, taking a file path, bytes or a stream with
        /// either settings or a profile name.
        /// </summary>
        IICAPResponse Respmod(string filePath, IICAPSettings settings);
        IICAPResponse Respmod(string filePath, string profileName);
        IICAPResponse Respmod(byte[] fileContents, string profileName);
        IICAPResponse Respmod(Stream fileStream, string profileName);
        IICAPResponse Respmod(byte[] fileContents, IICAPSettings settings);
        IICAPResponse Respmod(Stream fileStream, IICAPSettings settings);
        /// <summary>
        /// Stores the settings under the given name so later calls can refer to them by profile
        /// name.
        /// </summary>
        void SetConfigurationProfile(string profileName, IICAPSettings settings);
        IICAPSettings GetConfigurationProfile(string profileName);
    }
}
