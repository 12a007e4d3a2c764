 using System;
using System.Collections;
using SharedAddin.Log;
using System.IO;
using SharedAddin.Settings;

namespace SharedAddin.Entity
{
    /// <summary>
    /// Singleton holding the workspace root path and an in-memory list of package folders. Every
    /// access to the list goes through a lock on _packageFolderList.
    /// </summary>
    internal sealed class Workspace
    {
        #region Member Variables
        private const string DEFAULT_WORKSPACE_FOLDER = "Packages";

        private readonly AddinSettings _addinSettings;
        private readonly FileLocker _fileLocker;

        // Workspace.cs is a singleton. ***
        private static volatile Workspace _instance;
        private static readonly object _padlock = new object(); // lock used by singleton. ***
        private string _workspaceRootPath;
        private ArrayList _packageFolderList = new ArrayList();
        #endregion

        #region Constructors
        /// <summary>
        /// The folder list is only built when the root folder exists or was created. If
        /// CreateWorkspace returns false, _packageFolderList stays empty.
        /// </summary>
        private Workspace()
        {
            _addinSettings = AddinSettings.Instance;
            _fileLocker = new FileLocker();

            //do not provision until user has logged in sucessfully, because url is required to create workspace.
            // Workspace Root Path is not yet set (only set when CreateWorkspace is successful)
            if (CreateWorkspace())
            {
                ProvisionPackageFolderList();
            }
        }
        #endregion 

        #region Properties
        public static Workspace Instance
        {
            get
            {
                // lock down the code between test for instance == null and instantiation of the class
                // prevents multiple instances of the class from being created. ***
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        // it is possible that there are more than one instances were queued up to wait
                        // on the lock but the first of those instances would have created the instance 
                        // so the test to avoid creating a new instance when one exists is necessary. ***
                        if (_instance == null)
                            _instance = new Workspace();
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Private methods
        #region Workspace Methods
        /// <summary>
        /// Takes a snapshot of the root's direct subfolders only. Files at the root are ignored.
        /// Folders created later appear only through AddPackageFolder.
        /// </summary>
        private void ProvisionPackageFolderList()
        {
            DirectoryInfo workspaceFolder = new DirectoryInfo(_workspaceRootPath);
            _packageFolderList = new ArrayList();
            foreach (var f in workspaceFolder.GetDirectories())
                _packageFolderList.Add(f);
        }
        /// <summary>
        /// Creates a workspace folder for the given user
        /// </summary>
        /// <returns></returns>
        private bool CreateWorkspace()
        {
            // FileStorePath is read under a lock on the shared settings object, the same lock
            // other settings readers and writers take.
            lock(_addinSettings) {
                // Example: a FileStorePath of "C:\Store" gives "C:\Store\Packages".
                _workspaceRootPath = Path.Combine(_addinSettings.FileStorePath, DEFAULT_WORKSPACE_FOLDER);
            }

            //do not create if already exists
            if (!Directory.Exists(_workspaceRootPath))
            {
                try
                {
                    Directory.CreateDirectory(_workspaceRootPath);
                }
                catch(Exception)
                {
                    Logger.Log.Fatal(@"Creating workspace root folder");
                    return(false);
                }
            }
            return(true);
        }
        /// <summary>
        /// Linear search with a case-sensitive match on the folder name. Returns the first match's
        /// index; when nothing matches, the index is -1 and the result is false.
        /// </summary>
        private bool GetPackageFolderIndex(String pFolderName, out int pFolderIndex)
        {
            int index = 0;
            pFolderIndex = -1;

            lock (_packageFolderList)
            {
                foreach (DirectoryInfo d in _packageFolderList)
                {
                    if (d.Name.Equals(pFolderName))
                    {
                        pFolderIndex = index;
                        return true;
                    }
                    index++;
                }
            }
            return false;
        }
        #endregion
        private void ClearPackageFileAttributes(DirectoryInfo pPackageFolder)
        {
            // Only top-level files are reset; files in subfolders keep their attributes. The first
            // failing file ends the loop, so the files after it are left unchanged.
            FileInfo[] files = pPackageFolder.GetFiles();
            try 
            {
                foreach (FileInfo f in files)
                    File.SetAttributes(f.FullName, FileAttributes.Normal);
            }
            catch (Exception e)
            {
                Logger.Log.Warn("Resetting package file attributes", e); // Downgraded to Warn
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shallow copy: callers can enumerate without holding the lock, but the DirectoryInfo
        /// objects are shared with the live list.
        /// </summary>
        public ArrayList GetPackageFolderListCopy()
        {
            ArrayList copyPackageFolderList;
            lock (_packageFolderList)
            {
                copyPackageFolderList = (ArrayList)_packageFolderList.Clone();
            }
            return copyPackageFolderList;    
        }

        public void LockPackageFiles(Package pPackage)
        {
            _fileLocker.LockPackageFiles(pPackage);
        }

        /// <summary>
        /// Retries until it gets a GUID name not already on disk. The "N" format gives 32 hex
        /// digits without hyphens. The new folder is not added to the list here; the caller must
        /// pass it to AddPackageFolder.
        /// </summary>
        public DirectoryInfo CreatePackageFolder()
        {
            String guid;
            String pPackageSubFolder;
            do
            {
                guid = Guid.NewGuid().ToString("N");
                pPackageSubFolder = Path.Combine(_workspaceRootPath, guid); 
            } while (Directory.Exists(pPackageSubFolder));
            DirectoryInfo newPackageFolder = Directory.CreateDirectory(pPackageSubFolder); 
            return newPackageFolder;
        }
        public void AddPackageFolder(DirectoryInfo pPackageFolder, Package pPackage)
        {
            lock (_packageFolderList)
            {
                _packageFolderList.Add(pPackageFolder);
            }
            _fileLocker.LockPackageFiles(pPackage);
        }
        /// <summary>
        /// The package GUID is the folder name. Its files are unlocked only after the folder has
        /// been removed from the list and disk.
        /// </summary>
        public void RemovePackageFolder(Package pPackage)
        {
            if (pPackage != null)
            {
                RemovePackageFolder(pPackage.GUID);
                _fileLocker.UnlockPackageFiles(pPackage);
            }
        }
        public void RemovePackageFolder(String pFolderName)
        {
            DirectoryInfo d;
            int colIndex;

            lock (_packageFolderList)
            {
                if (GetPackageFolderIndex(pFolderName, out colIndex))
                {
                    d = (DirectoryInfo)_packageFolderList[colIndex];
                    _packageFolderList.RemoveAt(colIndex);
                    // Read-only attributes are cleared first so the recursive delete does not fail
                    // on read-only files.
                    if (Directory.Exists(d.FullName))
                    {
                        ClearPackageFileAttributes(d);
                        DeletePackageFolder(d);
                    }
                }
            }
        }
        /// <summary>
        /// Deletion is tried twice. A second failure is only logged, and the folder stays on disk.
        /// </summary>
        private void DeletePackageFolder(DirectoryInfo di)
        {
            try
            {
                if (di.Exists)
                {
                    try 
                    {
                        di.Delete(true);
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Warn("Cannot delete package folder: " + di.Name + " - Retrying Delete", e); // Downgraded to Warn
                        di.Delete(true);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log.Warn("Still cannot delete package folder: " + di.Name + " - It will be cleaned up by the recovery process", ex); // Downgraded to Warn
            }
        }

        /// <summary>
        /// Returns null when no folder name matches. The comparison is case-sensitive.
        /// </summary>
        public DirectoryInfo FindPackageFolder(String pFolderName)
        {
            lock (_packageFolderList)
            {
                foreach (DirectoryInfo dir in _packageFolderList)
                {
                    if (dir.Name.Equals(pFolderName))
                        return dir;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the maximum allowable workspace path length.
        /// This is usually used as a contraint when unzipping to ensure we do not
        /// unzip files that are longer than the path length limit.
        /// <returns>The maximun allowable path length. Return the length of the workspace path plus 1 for the path separator</returns>
        /// </summary>
        public int GetMaxWorkspacePathLength() 
        {
            // Only the length is used, and any "N"-format GUID is 32 characters. Example: a root
            // of "C:\Store\Packages" (17) plus "\" plus 32 gives 50, and the method returns 51.
            var guid = Guid.NewGuid().ToString("N");
            var pPackageSubFolder = Path.Combine(_workspaceRootPath, guid);
            return pPackageSubFolder.Length + 1; // add 1 for the path separator
        }
        #endregion
    }
}
