/*
 * Exposes a mounted remote site to a host file system as callbacks that return Win32 error codes.
 * Connect must run first. It builds logging from UserParams, decodes SiteParams, then creates and
 * mounts the Volume, and every callback reaches the cache through that Volume's CacheManager. Open
 * and create store a CacheFile and an open count in the caller's FileStreamContext. Read, write,
 * enumerate, resize and attribute calls then use that context, and FileClose releases it on the
 * last close. The callbacks hold the shared read side of fileSystemLock while touching the cache,
 * log exceptions and return a code. Optional open and close filters let the host veto opens or
 * observe final closes.
 */
using System;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using WelvoNor.CacheSystem;
using WelvoNor.Connectors;

using WelvoNor.Properties;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace WelvoNor.API
{
    /// <summary>
    /// This class provides a C# interface to the WebDrive API
    /// </summary>
    public class WebDriveAPI
    {
        /// <summary>
        /// This is logging mechanism
        /// </summary>
        private LoggerInstance Log = null;

        /// <summary>
        /// File system methods acquire a reference lock when accessing the cache.
        /// This is to prevent the cache from changing while file access commands are outstanding
        /// </summary>
        readonly ReaderWriterLockSlim fileSystemLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Both space figures start from Utility's default, so FreeSpace equals TotalSpace until a
        /// caller sets either property.
        /// </summary>
        public WebDriveAPI()
        {
            TotalSpace = Utility.GetDefaultSpaceAvailable();
            FreeSpace = TotalSpace;
        }

        #region GetFreeSpace

        /// <summary>
        /// The total amount of space on the drive
        /// </summary>
        public long TotalSpace { get; set; }
        /// <summary>
        /// The total anount of space available on the drive
        /// </summary>
        public long FreeSpace { get; set; }
        /// <summary>
        /// Indicates whether the drive supports quotas
        /// </summary>
        public bool SupportsQuota { get; set; }

        #endregion

        #region Volume Management


        #region Properties

        /// <summary>
        /// The cache manager instance
        /// </summary>
        CacheSystem.CacheManager cacheManager { get { return _volume.GetCacheManager(); } }

        #endregion

        #region SetUserParams
        /// <summary>
        /// The user params property
        /// </summary>
        public UserParams UserParams { get; set; }
        #endregion



        #region  SiteParams
        /// <summary>
        /// The user params property
        /// </summary>
        public SiteParams SiteParams { get; set; }
        #endregion

        #region SiteParamsJson

        /// <summary>
        /// The SiteParams property encoded in Json
        /// </summary>
        public string SiteParamsJson { get; set; }
        #endregion
        #region AppDataFolder

        /// <summary>
        /// Not backed by this object: both accessors forward to Utility, so the value is whatever
        /// Utility currently holds.
        /// </summary>
        public string AppDataFolder { get { return Utility.GetAppDataFolder(); } set { Utility.SetAppDataFolder(value); } }

        #endregion 


        #region IsConnected
        /// <summary>
        /// Indicates whether we are connected
        /// </summary>
        public bool IsConnected { get; private set; } = false;
        #endregion


        #region Connect
        /// <summary>
        /// Mounts the site described by SiteParams or SiteParamsJson using UserParams, and must
        /// succeed before any file callback, since those go through the Volume created here. It
        /// returns at once when already connected. IsConnected is set only when Mount reports
        /// success, so a failed attempt can be retried and builds a new Volume.
        /// </summary>
        public WDAPIResult Connect()
        {
            WDAPIResult retVal = new WDAPIResult();
            string pipeName;

            if (IsConnected)
            {
                return retVal;
            }

            // A null UserParams falls back to a default-constructed one, so logging and cache
            // settings then come from its defaults.
            if (UserParams != null)
            {
                theUserParams = UserParams;
            }
            else
            {
                theUserParams = new UserParams();
            }

            // The culture switches only for a non-empty locale other than "en". It sets the
            // default thread cultures and Resources.Culture, so localized strings follow the
            // user's language.
            if (!String.IsNullOrEmpty(theUserParams.Locale) && theUserParams.Locale != "en")
            {
                CultureInfo culture = CultureInfo.CreateSpecificCulture(theUserParams.Locale);
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Resources.Culture = culture;
            }

            try
            {
                // JSON, when supplied, replaces any SiteParams set directly. A decoding exception
                // ends Connect with InvalidParameter and the exception text, before any logger
                // exists.
                if (!String.IsNullOrEmpty(this.SiteParamsJson))
                {
                    this.SiteParams = Utility.LoadSiteParamsFromEncoded(this.SiteParamsJson);
                }
            }
            catch (System.Exception e)
            {
                retVal.SetError(WDErrorCode.InvalidParameter, e.ToString());
                return retVal;
            }

            // From here SiteParams must be non-null, set either directly or by the JSON above. The
            // log file is named after the site inside the macro-expanded LogFolder: site Docs
            // gives Docs.txt.
            string logFileName = Utility.Combine(Utility.MacroSubstitute(theUserParams.LogFolder), this.SiteParams.SiteName + ".txt", false);
            // The subsystem mask works this way: All overrides the individual switches, and
            // otherwise each enabled switch ORs in its flag. For example, CacheManager and
            // Database give CacheManager|Database, and no switches leave 0.
            Logger.SubSystem subsys = 0;

            // Setup logging
            if (theUserParams.LogSubsystemAll == true)
            {
                subsys = Logger.SubSystem.All;
            }
            else
            {
                if (theUserParams.LogSubsystemCacheManager == true)
                {
                    subsys |= Logger.SubSystem.CacheManager;
                }
                if (theUserParams.LogSubsystemConnector == true)
                {
                    subsys |= Logger.SubSystem.Connector;
                }
                if (theUserParams.LogSubsystemDatabase == true)
                {
                    subsys |= Logger.SubSystem.Database;
                }
                if (theUserParams.LogSubsystemFileSystem == true)
                {
                    subsys |= Logger.SubSystem.FileSystem;
                }

                if (theUserParams.LogSubsystemVolume == true)
                {
                    subsys |= Logger.SubSystem.Volume;
                }
            }

            // LoggingLevel is cast straight to the LogLevel enum, and LoggingEnable decides
            // whether output goes to the file.
            Logger globalLogger = new Logger(logFileName, subsys, theUserParams.LogArchiveOnStartup);

            globalLogger.Level = (Logger.LogLevel)theUserParams.LoggingLevel;
            globalLogger.LogToFile = theUserParams.LoggingEnable;

            // Log is assigned only here, and callbacks write through it tagged with the Volume
            // subsystem.
            Log = new LoggerInstance(globalLogger, Logger.SubSystem.Volume);
            Log.Info("WebDrive Version: " + Utility.GetAppVersion());
            Log.Info($"Build Date: {DalleVel.SRBuild.GetBuildDate()}");
            Log.Info("OS: " + System.Runtime.InteropServices.RuntimeInformation.OSDescription);
            Log.Info("Framework: " + System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription);
            Log.Info("Architecture: " + System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString());
            Log.Info($"Mounting site '{SiteParams.SiteName}' Type: {SiteParams.ConnectorName} ShareName: {SiteParams.GetShareName()}");

            Log.Info("Cache Folder: " + theUserParams.CacheFolder);
            Log.Info($"Backup Folder: {theUserParams.BackupFolder}  Backup Failed Transfers: {theUserParams.BackupFailedTransfers}");

            // The pipe name is derived from the site name and passed to Mount.
            Utility.GetPipeName(out pipeName, SiteParams.SiteName);

            // _volume is replaced on every Connect that gets past the early return. The
            // cacheManager property and all callbacks read through it.
            _volume = new Volume(globalLogger, theUserParams);

            _volume.MountFileSystemEnable = false;
            retVal = _volume.Mount(SiteParams, pipeName, false);

            if (retVal.IsSuccess)
            {
                IsConnected = true;
            }
            return retVal;
        }
        #endregion

        #region Disconnect
        /// <summary>
        /// Does not check IsConnected, so it needs a prior Connect that created _volume.
        /// IsConnected is false afterwards, so a later Connect mounts again.
        /// </summary>
        public WDAPIResult Disconnect(bool waitForTransfers = true)
        {
            // The caller receives UnMount's result, but CleanupMount runs whether or not
            // unmounting succeeded.
            WDAPIResult retVal = new WDAPIResult();
            retVal = _volume.UnMount(waitForTransfers);
            _volume.CleanupMount();
            IsConnected = false;
            return retVal;
        }
        #endregion
        #endregion

        #region Filesystem Callbacks

        // This is unique to the dotnet API, it processes errors and maps them from HResult to WIndows Win32 error values
        public int HRToWin32(int hr)
        {
            int err;
            // Keeps the low 16 bits of the HRESULT, where Win32-derived HRESULTs carry their code,
            // so 0x80070002 gives 2. A result of 0 becomes 5, so this mapping never yields 0.
            err = hr & 0xffff;
            if (err == 0)
            {
                err = 5;    // ERROR_ACCESS_DENIED		
            }
            return err;
        }

        /// <summary>
        /// Opens FileName for the host, keeping one CacheFile per FileStreamContext together with
        /// an open count. A context that is already open skips the cache: it re-runs the open
        /// filter and bumps the count. A fresh context asks the CacheManager to open the file. The
        /// result is 2 when the cache cannot produce the file, the filter's code on a veto, or an
        /// HRESULT mapping on exception.
        /// </summary>
        public int FileOpen(String FileName, UInt32 DesiredAcccess, UInt32 FileAttributes, UInt32 ShareMode, ref FileSystem.FileStreamContext Ctx)
        {
            int nError = 0;

            Log.Info("=> OnOpenFile '" + FileName + "' Access: " + Utility.FileAccessToString(DesiredAcccess));

            // The lock is taken before either branch. Each branch's finally releases it exactly
            // once, including on the early returns inside the try blocks.
            fileSystemLock.EnterReadLock();
            // if we already have the file, just increment the counter
            if (Ctx.OpenCount > 0)
            {
                try
                {
                    // The filter sees the same CacheFile on every extra open, so it can veto a
                    // second open with different access or sharing without affecting the first.
                    if (OnOpenFileFilter != null)
                    {
                        nError = OnOpenFileFilter(Ctx.cacheFile, Ctx.cacheFile.CacheInfo, DesiredAcccess, FileAttributes, ShareMode);
                        if (nError != 0)
                        {
                            return nError;
                        }
                    }

                    // On a repeat open only the count rises; the cache is not asked again.
                    Ctx.IncrementCounter();
                }
                catch (Exception e)
                {
                    nError = HRToWin32(e.HResult);
                    Log.Error("*** ERROR: OnOpenFile " + FileName, e);
                }
                finally
                {
                    fileSystemLock.ExitReadLock();
                    Log.Info("<= OnOpenFile " + FileName + " => " + nError.ToString() + " ref: " + Ctx.OpenCount.ToString());
                }
                return 0;
            }
            else
            {
                try
                {
                    // On success Ctx.cacheFile holds the opened file, and the filter, the counter
                    // and all later callbacks depend on it.
                    WDResult ret = _volume.GetCacheManager().FileOpen(FileName, out Ctx.cacheFile);

                    if (!ret.Success)
                    {
                        // There are multiple files that need to fetched from the server in order to create a WebDriveFile and cache it
                        // If this fails we return "file not found" so the file system knows what to do

                        nError = 2;    // ERROR_FILE_NOT_FOUND
                        return nError;
                    }

                    // A veto after a successful cache open must undo it. The CacheFile is closed
                    // and cleared, so the context is left as if it had never been opened.
                    if (OnOpenFileFilter != null)
                    {
                        nError = OnOpenFileFilter(Ctx.cacheFile, Ctx.cacheFile.CacheInfo, DesiredAcccess, FileAttributes, ShareMode);
                        if (nError != 0)
                        {
                            _volume.GetCacheManager().FileClose(Ctx.cacheFile );
                            Ctx.cacheFile = null;
                            return nError;
                        }
                    }

                    bool isDir = ((Ctx.cacheFile.CacheInfo.FileInfo.FileAttributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory);

                    // The count goes from 0 to 1 only after both the open and the filter succeed,
                    // so FileClose sees 1 for this handle.
                    Ctx.IncrementCounter();
                }
                catch (Exception e)
                {
                    nError = HRToWin32(e.HResult);
                    Log.Error("*** ERROR: OnOpenFile " + FileName, e);
                }
                finally
                {
                    fileSystemLock.ExitReadLock();
                    Log.Info("<= OnOpenFile " + FileName + " => " + nError.ToString() + " ref: " + Ctx.OpenCount.ToString());
                }
            }

            return nError;
        }

        /// <summary>
        /// Creates a file, or a directory when the Directory bit (0x10) is present in
        /// FileAttributes. Any unsuccessful CacheManager result becomes 5.
        /// </summary>
        public int FileCreate(String FileName, UInt32 DesiredAcccess, UInt32 FileAttributes, UInt32 ShareMode, ref FileSystem.FileStreamContext Ctx)
        {
            int nError = 0;

            bool createDir = false;
            createDir = ((FileAttributes & (uint)System.IO.FileAttributes.Directory) != 0);

            Log.Info("=> OnCreateFile " + FileName);
            fileSystemLock.EnterReadLock();
            try
            {
                 WDResult ret = _volume.GetCacheManager().FileCreate(FileName, out Ctx.cacheFile, createDir);
                if (!ret.Success)
                {
                    nError = 5;    // ERROR_ACCESS_DENIED
                    return nError;
                }
            }
            catch (Exception e)
            {
                Log.Info("ERROR: CreateFile " + FileName + " err: " + e.ToString());
                nError = HRToWin32(e.HResult);
            }
            finally
            {
                fileSystemLock.ExitReadLock();
                Log.Info($"<= OnCreateFile '{FileName}' returning {nError}");
            }

            // The count is raised outside the lock, and only when neither the creation result nor
            // an exception changed nError from 0.
            if (nError == 0)
            {
                Ctx.IncrementCounter();
            }

            return nError;
        }

        /// <summary>
        /// Releases one reference on the context. At a count of 1 this is the final close: the
        /// close filter sees the CacheInfo first, then the CacheFile goes back to the CacheManager
        /// and the context is cleared. Otherwise the count just drops by one. Exceptions are only
        /// logged, and the method returns 0 in every case.
        /// </summary>
        public int FileClose(FileSystem.FileStreamContext Ctx)
        {
            int nError = 0;
            String FileName = string.Empty;
            bool finalClose = false;
            try
            {
                fileSystemLock.EnterReadLock();

                FileName = Ctx.cacheFile.CacheInfo.FileSpec;
                Log.Info($"=> OnCloseFile '{FileName}'");

                // OpenCount 1 marks the last handle. For example, two opens followed by two closes
                // go from 2 to 1 on the first close and release the CacheFile on the second.
                if (Ctx.OpenCount == 1)
                {
                    if (OnCloseFileFilter != null)
                    {
                        OnCloseFileFilter(Ctx.cacheFile.CacheInfo);
                    }
                    finalClose = true;

                    if (Ctx.cacheFile != null)
                    {
                        _volume.GetCacheManager().FileClose(Ctx.cacheFile);
                        Ctx.cacheFile = null;
                    }
                }
                else
                {
                    Ctx.DecrementCounter();
                }
            }
            catch (Exception e)
            {
                Log.Error("ERROR: CloseFile " + FileName + " err: ", e);
            }
            finally
            {
                fileSystemLock.ExitReadLock();
                Log.Info($"<= OnCloseFile('{FileName}') finalClose={finalClose} return {nError}");
            }

            return nError;
        }

        /// <summary>
        /// Creates a directory by calling FileCreate with only the Directory attribute on a
        /// throwaway context, then closing it. FileCreate raises the count to 1, so FileClose takes
        /// the final-close path and releases the CacheFile at once. The method returns FileCreate's
        /// code.
        /// </summary>
        public int CreateDirectory(string FileName)
        {
            int nError = 0;
            try
            {
                FileSystem.FileStreamContext Ctx = new FileSystem.FileStreamContext();
                nError = FileCreate(FileName, 0, (uint)System.IO.FileAttributes.Directory, 0, ref Ctx);
                if (nError == 0)
                {
                    FileClose(Ctx);
                }
            }
            catch (Exception e)
            {
                Log.Error("WebDriveAPI: CreateDirectory " + FileName + ", error: " + e.Message);
            }
            return nError;
        }


        /// <summary>
        /// This method enumerates the files in a directory
        /// It will be called repeatedly until it returns FileFound=false 
        /// </summary>
        /// <param name="fileContext">The open file context, we will access the cacheFile to perform the enumeration</param>
        /// <param name="enumInfo">An object passed in that includes the output fields, a flag indicating whether a file was found and the details of the file</param>
        /// <returns>Win32 error code</returns>
        public int EnumDirectory(ref FileSystem.FileStreamContext fileContext, ref EnumerationInfo enumInfo)
        {
            string Mask = "*";
            string FileSpec = "";
            bool found = false;

            try
            {
                fileSystemLock.EnterReadLock();

                // Cleared at the start so that an early access-denied return, or an exception
                // before the read loop, reports no entry.
                enumInfo.FileFound = false;

                // A null or empty mask means all entries. The mask matters only when a new
                // enumeration is opened; a continuing one keeps the mask stored in its context.
                if (!String.IsNullOrEmpty(enumInfo.Mask))
                {
                    Mask = enumInfo.Mask;
                }

                // Get an enumeration object we can use to read the files in the directory
                API.FileSystem.DirectoryEnumerationContext enumContext = null;

                // Restart drops the stored context, so the enumeration reopens from the first
                // entry with the current mask.
                if (enumInfo.Restart)
                {
                    enumInfo.EnumContext = null;
                }

                if (enumInfo.EnumContext == null)
                {
                    FileSpec = fileContext.cacheFile.FileSpec;

                    enumContext = new API.FileSystem.DirectoryEnumerationContext(FileSpec, Mask);

                    Log.Info(String.Format("Enumerate '{0}' on directory '{1}'", Mask, FileSpec));

                    // EnumerationOpen fills the inner enumerator on the new context. On failure 5
                    // is returned and nothing is stored, so the next call tries to open again.
                    if (!fileContext.cacheFile.GetDirectory().EnumerationOpen(Mask, out enumContext.enumContext))
                    {
                        return 5;    // ERROR_ACCESS_DENIED
                    }

                    // pass the context back so it'll be called for the next read operation
                    enumInfo.EnumContext = enumContext;
                }
                else
                {
                    // Continuing calls reuse the enumerator and FileSpec from the first call, and
                    // fileContext is not consulted again.
                    enumContext = enumInfo.EnumContext;
                    FileSpec = enumContext.FileSpec;
                }

                WebDriveFileInfo item;

                enumInfo.FileFound = false;

                // Skips '.', '..', names Utility rejects and names not matching the mask. The loop
                // stops at the first acceptable entry, or at null once the directory is exhausted,
                // so each call yields at most one entry.
                while ((item = enumContext.enumContext.ReadItem()) != null)
                {
                    if (item.FileName != "." && item.FileName != ".." && Utility.FilenameIsValid(item.FileName) && Utility.FileMatchesPattern(enumContext.Mask, item.FileName))
                    {             
                        break;
                    }
                }

                found = (item != null);
                enumInfo.FileFound = found;

                // Directories report size 0 whatever length the item carries.
                if (found)
                {
                    enumInfo.FileName = item.FileName;
                    enumInfo.CreationTime = item.CreationTime;
                    enumInfo.LastAccessTime = item.LastAccessTime;
                    enumInfo.LastWriteTime = item.LastModifiedTime;
                    if ((item.FileAttributes & FileAttributes.Directory) != 0)
                    {
                        enumInfo.FileSize = 0;
                    }
                    else
                    {
                        enumInfo.FileSize = (ulong)item.FileLength;
                    }

                    // This raw value is overwritten by ProcessFileAttributes, which starts from
                    // the same bits and may add NotContentIndexed and ReadOnly.
                    enumInfo.FileAttributes = Convert.ToUInt32(item.FileAttributes);

                    // Add thumbnail support, Windows only
                    enumInfo.FileAttributes = ProcessFileAttributes(item);
                }

                // 0 is returned both for a found entry and at the end, so callers stop when
                // FileFound is false. Exceptions are logged and also end with 0.
                return 0;
            }
            catch (Exception e)
            {
                Log.Error("Caught exception in OnEnumDirectory", e);
            }
            finally
            {
                fileSystemLock.ExitReadLock();
            }
          
            return 0;

        }

        /// <summary>
        /// Fills the caller's WebDriveFileInfo from the cached metadata for FileName. It returns 2
        /// when the cache has no entry, otherwise 0, or an HRESULT mapping on exception.
        /// </summary>
        public int FileGetInfo(string FileName, WebDriveFileInfo FileInfo )
        {
            int nError = 0;
            FileAttributes fileAttributes;

            try
            {
                Log.Info($"=> OnGetFileInfo '{FileName}'");
                fileSystemLock.EnterReadLock();

                // OK, this is a bit of a hack. Because Windows will open the file to monitor it it will call GetFileInfo on a secondary stream assoiated with the file
                // ie test.docx:Zone.Zone.Identifier if we get a file name like this we remove the stream part and return the info for the original file
                // later, if the file is actuyally written to the secondary stream will overwrite the original which we will then delete.
                int colon = FileName.LastIndexOf(':');
                // Strips a trailing stream name so the base file's info is returned:
                // 'test.docx:Zone.Identifier' becomes 'test.docx'. A colon at index 0 is left
                // alone.
                if (colon != -1 && colon > 0 && colon != FileName.Length)
                {
                    FileName = FileName.Substring(0, colon);
                }

                CacheInfo cacheInfo = null;
                // The lookup uses the stripped name, so a stream path resolves to the base file's
                // cache entry.
                if (!_volume.GetCacheManager().FileGetInfo(FileName, out cacheInfo).Success)
                {
                    nError = 2;    // ERROR_FILE_NOT_FOUND
                    return nError;
                }

                fileAttributes = cacheInfo.FileInfo.FileAttributes;
                FileInfo.FileName = cacheInfo.FileInfo.FileName;
                FileInfo.CreationTime = cacheInfo.FileInfo.CreationTime;
                FileInfo.LastAccessTime = cacheInfo.FileInfo.LastAccessTime;
                FileInfo.LastModifiedTime = cacheInfo.FileInfo.LastModifiedTime;
                // As in enumeration, directories report length 0.
                if ((fileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    FileInfo.FileLength = 0;
                }
                else
                {
                    FileInfo.FileLength = cacheInfo.FileInfo.FileLength;
                }
                // Overwritten by the ProcessFileAttributes call that follows, which starts from
                // these same bits.
                FileInfo.FileAttributes = fileAttributes;


                // Add thumbnail support, Windows only
                FileInfo.FileAttributes = (FileAttributes)ProcessFileAttributes(cacheInfo.FileInfo);

                return nError;
            }
            catch (System.Exception e)
            {
                Log.Error($"OnGetFileInfo Exception file: {FileName}", e);
                nError = HRToWin32(e.HResult);
                return nError;
            }
            finally
            {
                Log.Info($"<= OnGetFileInfo {FileName} Size: {FileInfo.FileLength} Attr: {FileInfo.FileAttributes} Error: {nError}" );
                fileSystemLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Evaluated once per instance; on other platforms ProcessFileAttributes returns the
        /// attributes unchanged.
        /// </summary>
        bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// Returns the entry's attributes with extra bits on Windows: NotContentIndexed unless
        /// thumbnails are enabled or the name ends in .url, and ReadOnly when the site is mounted
        /// read-only. For example, Archive (0x20) with thumbnails off on a read-only drive gives
        /// 0x2021. It needs a connected _volume for the site settings.
        /// </summary>
        public UInt32 ProcessFileAttributes(WebDriveFileInfo fileInfo)
        {
            // Windows will generate thumbnails on any file it sees in a read only folder. This causes performace issues so we need to tell it not to unless thumbnails are enabled
            UInt32 attributes = (uint)fileInfo.FileAttributes;

            if (isWindows)
            {
                bool isUrlFile = false;
                // The comparison is case-sensitive, so only a lowercase .url suffix counts.
                if (fileInfo.FileName.EndsWith(".url"))
                {
                    isUrlFile = true;
                }

                if (!_volume.GetCacheManager().SiteParams.EnableThumbnails && !isUrlFile)
                {
                    attributes |= (UInt32)System.IO.FileAttributes.NotContentIndexed;
                }

                bool isReadOnly = _volume.GetCacheManager().SiteParams.DriveReadOnly;
                if (isReadOnly)
                {
                    attributes |= (UInt32)System.IO.FileAttributes.ReadOnly;
                }
            }
            return attributes;
        }

        /// <summary>
        /// Reads up to BytesToRead bytes at Position into Buffer through the context's CacheFile,
        /// which sets BytesRead. Both a false result and an exception give 5 rather than an HRESULT
        /// mapping.
        /// </summary>
        public int FileRead(FileSystem.FileStreamContext Ctx, Int64 Position, ref byte[] Buffer, Int32 BytesToRead, ref Int32 BytesRead)
        {
            int nError = 0;
            String FileSpec = "";

            try
            {
                fileSystemLock.EnterReadLock();
  
                CacheSystem.CacheFile cacheFile = Ctx.cacheFile;
                FileSpec = cacheFile.CacheInfo.FileSpec;

                Log.Info($"=> FileRead '{FileSpec}' Position: {Position} BytesToRead: {BytesToRead}");

                if (!cacheFile.Read(Buffer, Position, BytesToRead, out BytesRead))
                {
                    nError = 5;
                    return nError;
                }
            }
            catch (Exception e)
            {
                Log.Error("ERROR: OnReadFile exception " + FileSpec, e);
                nError = 5; // ACCESS_DENIED
            }
            finally
            {
                fileSystemLock.ExitReadLock();
                Log.Info($"<= OnReadFile '{FileSpec}' BytesRead: {BytesRead} return {nError} ");
            }

            return nError;
        }

        /// <summary>
        /// Writes BytesToWrite bytes from Buffer at Position through the context's CacheFile.
        /// BytesWritten is zeroed first so every failure reports nothing written. On success it is
        /// set to the full request, since Write reports only success or failure.
        /// </summary>
        public int FileWrite(FileSystem.FileStreamContext Ctx, Int64 Position, byte[] Buffer, Int32 BytesToWrite, ref Int32 BytesWritten )
        {
            int nError = 0;
            String FileSpec = "";

            BytesWritten = 0;
            try
            {
     
                fileSystemLock.EnterReadLock();

                CacheSystem.CacheFile cacheFile = Ctx.cacheFile;

                FileSpec = cacheFile.CacheInfo.FileSpec;

                Log.Info($"=> OnWriteFile '{FileSpec}' BytesToWrite={BytesToWrite} Position={Position}");

                if (!cacheFile.Write(Buffer, Position, BytesToWrite))
                {
                    return 5;   // ERROR_ACCESS_DENIED
                }

                BytesWritten = BytesToWrite;
            }
            catch (Exception e)
            {
                Log.Error("*** ERROR: OnWriteFile Exception " + FileSpec, e);
                nError = HRToWin32(e.HResult);
                return nError;
            }
            finally
            {
                fileSystemLock.ExitReadLock();

                Log.Info($"<= OnWriteFile file '{FileSpec}' return {nError}");
            }

            return nError;
        }

        /// <summary>
        /// Deletes through the CacheManager. Unlike the other callbacks, a failed result is
        /// translated from its WDErrorCode into the matching Windows error instead of a fixed code.
        /// </summary>
        public int FileDeleteFile(String FileSpec)
        {
            int nError = 0;

            fileSystemLock.EnterReadLock();
            try
            {
                Log.Info("=> OnDeleteFile " + FileSpec);
                WDResult retVal = cacheManager.FileDelete(FileSpec);
                if (!retVal.Success)
                {
                    // convert to a Windows error code
                    nError = (int)WindowsError.FromWDError((WDErrorCode)retVal.ErrorCode);
                }

                
            }
            catch (Exception e)
            {
                nError = HRToWin32(e.HResult);
                Log.Error("Exception in OnDeleteFile", e);
            }
            finally
            {
                fileSystemLock.ExitReadLock();
                Log.Info("<= OnDeleteFile return " + nError.ToString());
            }
            return nError;
        }

        /// <summary>
        /// Renames or moves through the CacheManager, passing replaceExisting on. Any unsuccessful
        /// result is reported as 5.
        /// </summary>
        public int FileRenameOrMove(string OldFileName, string NewFileName, bool replaceExisting)
        {
            int nError = 0;

            try
            {
                Log.Info("=> OnRename " + OldFileName + " => " + NewFileName);

                fileSystemLock.EnterReadLock();
                WDResult retVal = cacheManager.FileRename(OldFileName, NewFileName, replaceExisting);
                if (!retVal.Success)
                {
                    nError = 5;    // ERROR_ACCESS_DENIED
                    return nError;
                }
            }
            catch (Exception e)
            {
                Log.Info("ERROR: OnRename exception " + OldFileName + "err: " + e.ToString());
                nError = HRToWin32(e.HResult);
            }
            finally
            {
                fileSystemLock.ExitReadLock();

                Log.Info($"<= OnRename '{OldFileName}' to '{NewFileName}' returned {nError}");
            }

            return nError;
        }

        /// <summary>
        /// Reports the length recorded in the cached metadata for the open file. On exception
        /// fileLength stays 0 and the HRESULT mapping is returned.
        /// </summary>
        public int GetFileLength(FileSystem.FileStreamContext Ctx, out long fileLength)
        {
            int nError = 0;

            fileLength = 0;
            try
            {
                fileSystemLock.EnterReadLock();

                CacheFile cacheFile = Ctx.cacheFile;
                fileLength = (long)cacheFile.CacheInfo.FileInfo.FileLength;
            }
            catch (Exception e)
            {
                Log.Error("ERROR: GetFileLength exception " + e.ToString());
                nError = HRToWin32(e.HResult);
            }
            finally
            {
                fileSystemLock.ExitReadLock();
            }

            return nError;
        }

        /// <summary>
        /// Resizes the open file to EndOfFile bytes through its CacheFile; a false result gives 5.
        /// </summary>
        public int SetEndOfFile(FileSystem.FileStreamContext Ctx, Int64 EndOfFile)
        {
            int high = Convert.ToInt32((EndOfFile >> 32) & 0xffffffff);
            int nError = 0;

            Int64 NewSize = EndOfFile;

            try
            {
                fileSystemLock.EnterReadLock();
                
                CacheFile cacheFile = Ctx.cacheFile;
                Log.Info("=> OnSetEndOfFile " + NewSize.ToString() + " on " + cacheFile.CacheInfo.FileSpec);

                if (!cacheFile.SetEndOfFile(NewSize))
                {
                    nError = 5; // ACCESS_DENIED;
                }
            }
            catch (Exception e)
            {
                Log.Error("ERROR: OnSetEndOfFile exception " + e.ToString());
                nError = HRToWin32(e.HResult);

            }
            finally
            {
                fileSystemLock.ExitReadLock();                 
                Log.Info("<= OnSetEndOfFile return " + nError.ToString());
            }
            return nError;
        }

        /// <summary>
        /// Handle the call back to set file attributes and times
        /// </summary>
        /// <param name="Ctx"></param>
        /// <param name="ftCreationTime"></param>
        /// <param name="ftLastAccessTime"></param>
        /// <param name="ftLastWriteTime"></param>
        /// <param name="ftChangeTime"></param>
        /// <param name="Attributes"></param>
        /// <returns></returns>
        public int FileSetAttributes(FileSystem.FileStreamContext Ctx, UInt64 ftCreationTime, UInt64 ftLastAccessTime, UInt64 ftLastWriteTime, UInt64 ftChangeTime, UInt32 Attributes)
        {
            int nError = 0;

            try
            {
                fileSystemLock.EnterReadLock();

                String FileSpec = Ctx.cacheFile.FileSpec;

                CacheFile cacheFile = Ctx.cacheFile;

                Log.Info($"=> OnSetFileAttributes '{FileSpec}' attr {Attributes}");

                // A read-only site rejects every change with 5 before any field is touched.
                if (cacheManager.SiteParams.DriveReadOnly)
                {
                    Log.Info("Setting attributes for file '" + FileSpec + "' note allowed, drive is read only");
                    nError = 5;
                    return nError;
                }

                // Each argument of 0 means leave that value unchanged. A non-zero Attributes
                // replaces the whole attribute set rather than adding bits.
                if (Attributes != 0)
                {
                    cacheFile.CacheInfo.FileInfo.FileAttributes = (FileAttributes)Attributes;
                    cacheFile.MetadataDirty = true;
                }
                // Times arrive as 64-bit FILETIME values and are read as UTC. A value above
                // Int64.MaxValue turns negative in the cast and makes FromFileTimeUtc throw, which
                // the catch maps to an error code.
                if (ftCreationTime != 0)
                {
                    cacheFile.CacheInfo.FileInfo.CreationTime = DateTime.FromFileTimeUtc((long)ftCreationTime);
                    Log.Info($"   setting CreationTime on {FileSpec} to {cacheFile.CacheInfo.FileInfo.CreationTimeLocal.ToString()}");
                    cacheFile.MetadataDirty = true;
                }

                // Unlike the attribute, creation-time and write-time updates, this one does not
                // set MetadataDirty, so an access-time-only change is not flagged.
                if (ftLastAccessTime != 0)
                {
                    cacheFile.CacheInfo.FileInfo.LastAccessTime = DateTime.FromFileTimeUtc((long)ftLastAccessTime);
                    Log.Info($"   setting LastAccessTime on {FileSpec} to {cacheFile.CacheInfo.FileInfo.LastAccessTimeLocal.ToString()}");
                }

                if (ftLastWriteTime != 0)
                {
                    cacheFile.CacheInfo.FileInfo.LastModifiedTime = DateTime.FromFileTimeUtc((long)ftLastWriteTime);
                    Log.Info($"   setting LastWriteTime on {FileSpec} to {cacheFile.CacheInfo.FileInfo.LastModifiedTimeLocal.ToString()}");
                    cacheFile.MetadataDirty = true;
                }
                // The change time is converted only for the log and is not stored.
                if (ftChangeTime != 0)
                {
                    var t = DateTime.FromFileTimeUtc((long)ftChangeTime);
                    Log.Info($"   setting ChangeTime on {FileSpec} to {t.ToLocalTime()}");
                }
            }
            catch(Exception e)
            {
                Log.Info("ERROR: OnSetFileAttributes exception " + e.ToString());
                nError = HRToWin32(e.HResult);
            }
            finally
            {
                fileSystemLock.ExitReadLock();

                Log.Info("<= SetFileAttributes return " + nError.ToString());
            }
            return nError;
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Called on a file's final close with its CacheInfo, before the CacheFile is returned to
        /// the CacheManager.
        /// </summary>
        public delegate void CloseFileFilter(CacheInfo cacheInfo);
        /// <summary>
        /// Called when a file is about to be opened, a non-zero return value fails the open with that error
        /// </summary>
        /// <param name="cacheFile"></param>
        /// <param name="cacheInfo"></param>
        /// <param name="DesiredAcccess"></param>
        /// <param name="FileAttributes"></param>
        /// <param name="ShareMode"></param>
        public delegate int OpenFileFilter(CacheFile cacheFile, CacheInfo cacheInfo, uint DesiredAcccess, uint FileAttributes, uint ShareMode);

        /// <summary>
        /// Null means no filtering. When set, it runs on every open, including repeat opens of an
        /// already open context.
        /// </summary>
        public OpenFileFilter OnOpenFileFilter;
        /// <summary>
        /// Null means no notification on final close.
        /// </summary>
        public CloseFileFilter OnCloseFileFilter;
        #endregion
        #region Private Members

        /// <summary>
        /// Null until Connect builds it; every cache access in this class goes through it.
        /// </summary>
        private Volume _volume = null;
        /// <summary>
        /// Set by Connect, either from UserParams or from a default instance.
        /// </summary>
        private UserParams theUserParams;
        private SiteParams theSiteParams;

        #endregion
    }
}
