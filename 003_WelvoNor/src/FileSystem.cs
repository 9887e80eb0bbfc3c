using WelvoNor.CacheSystem;
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace WelvoNor
{
    //
    // this is the base class for file system management, each file system type is defined in the FileSystem field
    // of DrivesParams
    public class FileSystem
    {
        protected LoggerInstance Log;
        private int _fileId = 1; // start the first id at 1

        public delegate int OpenFileFilter(CacheFile cacheFile, CacheInfo cacheInfo, uint DesiredAcccess, uint FileAttributes, uint ShareMode);
        public OpenFileFilter OnOpenFileFilter;
        public delegate void CloseFileFilter(CacheInfo cacheInfo);
        public CloseFileFilter OnCloseFileFilter;

        protected bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        /// <summary>
        /// Recursion is allowed, so a thread holding the lock can take it again without
        /// deadlocking.
        /// </summary>
        protected ReaderWriterLockSlim fileSystemLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion); // reentrant

        protected CacheManager cacheManager;

        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }

        public FileSystem(Logger logger, CacheManager theCacheManager)
        {
            cacheManager = theCacheManager;
            Log = new LoggerInstance(logger, Logger.SubSystem.FileSystem ); 
            TotalSpace = Utility.GetDefaultSpaceAvailable();
            FreeSpace = TotalSpace;
        }

        public virtual void NotifyDirectoryChange(string fileSpec)
        {
            return;
        }
        public virtual void WaitForTransfers( )
        {
            return;
        }
        public virtual bool Init()
        {
            return false;
        }
        public virtual bool UnMount(string DriveLetter)
        {
            return false;
        }

        public int GetNextFileId()
        {
            // Safe across threads. Increment returns the new value, so with _fileId starting at 1
            // the first id handed out is 2.
            return Interlocked.Increment(ref _fileId);
        }
        protected string GetPathWithMount(string fileSpec)
        {
            // On macOS and Linux the path inside the mount is returned unchanged.
            if (!Utility.IsWindows())
                return fileSpec;


            // get the server name used for the UNC path of the drive
            string remoteMachineName = Utility.GetUNCServerName(cacheManager.SiteParams, cacheManager.UserParams);


            // always    use machine name if allowed
            if (cacheManager.SiteParams.AllowUsersToMapDrive)
            {
                // When users may map the drive themselves, the local machine name replaces the
                // configured UNC server.
                remoteMachineName = Environment.MachineName;
            }

            string path;

            if(cacheManager.SiteParams.DevicelessConnection)
            {
                // Example: machine "SRV", share "Docs" and fileSpec "a\b.txt" give
                // "\\SRV\Docs\a\b.txt".
                path = $"\\\\{remoteMachineName}\\{cacheManager.SiteParams.GetShareName()}\\{fileSpec}"; 

            }
            else
            {
                // No separator is inserted here. DriveLetterUsed or fileSpec must supply it.
                path = cacheManager.SiteParams.DriveLetterUsed + fileSpec;
            }
            return path;
        }
        //
        //  return file attributes from fileinfo, when thumbnails are disabled mark files other than URL files offline
        // so that windows does not read file contents when doing a directory listing
        //
        public uint ProcessFileAttributes(WebDriveFileInfo fileInfo)
        {
            // On systems other than Windows, the attributes are passed through unchanged.
            uint fileAttributes = (uint)fileInfo.FileAttributes; /* default is to use the given file attributes */
            if ( isWindows)   /* don't do any of this for mac or linux, not sure what equavalent is if any*/
            {
                bool urlFileName = false;
                // EndsWith is case-sensitive, so a name like "A.URL" is not treated as a URL file
                // and gets marked offline.
                if (fileInfo.FileName.EndsWith(".url"))
                    urlFileName = true;
                if (cacheManager.SiteParams.EnableThumbnails == false && !urlFileName)
                {
                    fileAttributes |= 0x1000u;   /* offline */
                }
                // The read-only flag is added on top of the offline flag when both apply.
                if (cacheManager.SiteParams.DriveReadOnly == true)
                    fileAttributes |= (uint)System.IO.FileAttributes.ReadOnly;
            }
            return fileAttributes;
        }
    }
}
