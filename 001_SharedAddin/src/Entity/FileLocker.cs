using System;
using System.Collections.Generic;
using System.IO;
using SharedAddin.Log;

namespace SharedAddin.Entity
{
    /// <summary>
    ///     Contains methods to lock package files to prevent third party applications like anti virus programs from modifying
    ///     or deleteing package files prior to upload.
    /// </summary>
    internal sealed class FileLocker
    {
        #region Constructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        public FileLocker()
        {
            _fileStreamMap = new Dictionary<string, FileStream>();
        }

        #endregion

        #region Utility Methods

        /// <summary>
        ///     Lock package files to prevent third party applications like anti virus programs from modifying or deleteing
        ///     package files prior to upload.
        /// </summary>
        /// <param name="pPackage">Package whose files are to be locked</param>
        public void LockPackageFiles(Package pPackage)
        {
            try
            {
                if (pPackage.Files != null &&
                    pPackage.Files.Length > 0)
                {
                    foreach (PackageFile packageFile in pPackage.Files)
                    {
                        // Only surrogate files are locked and unlocked; all other package files
                        // are left untouched.
                        if (packageFile.IsSurrogate)
                        {
                            LockFile(pPackage.GUID, packageFile.Path);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(@"Locking package files", e);
            }
        }

        /// <summary>
        ///     Unlock package files to allow third party applications like anti virus to modify or delete package files after
        ///     upload.
        /// </summary>
        /// <param name="pPackage">Package whose files are to be unlocked</param>
        public void UnlockPackageFiles(Package pPackage)
        {
            try
            {
                if (pPackage.Files != null &&
                    pPackage.Files.Length > 0)
                {
                    foreach (PackageFile packageFile in pPackage.Files)
                    {
                        if (packageFile.IsSurrogate)
                        {
                            UnlockFile(pPackage.GUID, packageFile.Path);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(@"Unlocking package files", e);
            }
        }

        /// <summary>
        ///     Unlock file to allow third party applications like anti virus to modify or delete the specified package file.
        /// </summary>
        /// <param name="pPackageFolderName">Name of the folder containing the package files</param>
        /// <param name="pFilePath">Path of the file to unlock</param>
        private void UnlockFile(string pPackageFolderName, string pFilePath)
        {
            try
            {
                FileStream fileStream;
                string keyName = pPackageFolderName + pFilePath;

                lock (_fileStreamMap)
                {
                    // Unlocking a key that was never locked does nothing; a failure to open is
                    // logged and leaves the file unlocked rather than aborting the package.
                    if (_fileStreamMap.ContainsKey(keyName))
                    {
                        fileStream = _fileStreamMap[keyName];
                        fileStream.Close();
                        _fileStreamMap.Remove(keyName);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(@"Unlocking file", e);
            }
        }

        /// <summary>
        ///     Lock file to prevent third party applications like anti virus to modify or delete the specified package file.
        /// </summary>
        /// <param name="pPackageFolderName">Name of the folder containing the package files</param>
        /// <param name="pFilePath">Path of the file to lock</param>
        private void LockFile(string pPackageFolderName, string pFilePath)
        {
            try
            {
                FileStream fileStream;
                // The key is the package GUID followed by the path, so the same file locked for
                // two packages holds two streams.
                string keyName = pPackageFolderName + pFilePath;

                lock (_fileStreamMap)
                {
                    // Locking an already locked key does nothing, which makes repeated calls safe
                    // against leaking a second stream.
                    if (!_fileStreamMap.ContainsKey(keyName))
                    {
                        // Opening with FileShare.Read lets others read the file while blocking
                        // writes and deletes for as long as the stream stays open. The stream is
                        // only released by UnlockFile.
                        fileStream = new FileStream(pFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        _fileStreamMap.Add(keyName, fileStream);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(@"Locking file", e);
            }
        }

        #endregion

        #region Data Members

        /// <summary>
        ///     [Key] Name of the folder containing the package files + [Value] <see cref="FileStream" /> to lock and unlock
        /// </summary>
        private readonly Dictionary<string, FileStream> _fileStreamMap;

        #endregion
    }
}
