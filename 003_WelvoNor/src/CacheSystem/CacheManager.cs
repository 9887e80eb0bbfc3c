/*
 * Keeps a local cache of remote files and folder listings: content files and listing databases
 * live on disk, and each item has a row in a CacheDatabase. Open, create, delete, rename and
 * get-info calls resolve a path by walking down from the root one folder at a time through the
 * cached listings. Each step opens a CacheFile from a shared pool under myLock and closes it once
 * the next level is found. The constructor runs Initialize, which lays out the folders, opens the
 * database, does any flushing the settings require, totals the cache into cacheContents and starts
 * background tasks that poll the server for changes and download offline items. The add, update
 * and remove handlers keep cacheContents current, and once a count or byte limit is passed a
 * least-recently-used purge runs.
 */
#nullable disable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelvoNor.Connectors;

namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// myLock serializes pool lookups against database find-or-create, so two threads cannot both
    /// create a cache entry for the same path. offlineLock separately guards the offline list and
    /// the offline sync task. Because C# lock is re-entrant on the same thread, methods such as
    /// FlushFileByFileId can call FileClose or FileOpenByFileId while already holding myLock.
    /// </summary>
    public class CacheManager : IDisposable
    {
        public ConnectorManager ConnectorManager { get; }
        /// <summary>
        /// Holds the CacheFile objects that are open. Opens, closes, renames and id lookups on it
        /// in this class are done inside lock(myLock).
        /// </summary>
        private CacheFilePool filePool;
        public CacheDatabase CacheDatabase;
        /// <summary>
        /// 10 * 1048576 = 10,485,760 bytes. The cast makes the product a long, matching the long
        /// file lengths it is compared with.
        /// </summary>
        public const long FileLengthLimitForBackgroundUpdate = 10 * (long)1048576; // 10MB, larger files will not be updated in the background
        public const int RecentlyUsedMinutesLimit = 5;

        /// <summary>
        /// The dir walk gives the root this FileId and a ParentFileId of 0, so every top-level item
        /// has 1 as its parent id.
        /// </summary>
        public const int RootFolderFileId = 1;
        private string _cacheRootFolder;
        LoggerInstance Log;
        Logger _logger;
        private CacheFileValidator cacheFileValidator;
        private Task<bool> _taskMonitor;

        public delegate void ChangeDirectoryNotify(string fileSpec);
        public ChangeDirectoryNotify OnNotifyChangeDirectory;

        public SiteParams SiteParams { get; }
        public UserParams UserParams { get; }

        public string CacheFilesFolder { get; set; }
        public string CacheListingsFolder { get; set; }

        /// <summary>
        /// A single platform separator, "\" on Windows and "/" elsewhere. It serves both as the
        /// root's spec and as the root's file name in listings.
        /// </summary>
        public string RootFolder = Path.DirectorySeparatorChar.ToString();
        /// <summary>
        /// Comes from cancelTokenSource. Cancelling it (Shutdown or Dispose) ends the
        /// change-monitor loop and makes the flush, purge and cache-scan loops stop at their next
        /// item.
        /// </summary>
        public CancellationToken CancelToken { get; private set; }
        CancellationTokenSource cancelTokenSource = new();

        private CacheContents cacheContents;
        /// <summary>
        /// Filled in Initialize by splitting LocalOnlyFilterList on commas, so "*.bak, ~*" gives
        /// "*.bak" and " ~*". IsFileNameLocalOnly trims each entry before matching.
        /// </summary>
        private string[] localFilesOnlyList;
        object myLock = new object();

        /// <summary>
        /// Maps the path an Office file had before it was renamed to a local-only name to that
        /// file's server id. A later rename back to the same path can then reuse the id (see
        /// PreRenameFilter and PostRenameFilter).
        /// </summary>
        ConcurrentDictionary<string, string> dictFileToServerId = new();

        /// <summary>
        /// True only once the main token source has been cancelled. Long enumerations check it
        /// between items.
        /// </summary>
        public bool IsCancelled { get { return cancelTokenSource != null && cancelTokenSource.IsCancellationRequested;  } }

        /// <summary>
        /// The offline download task and its own token. StopOfflineSync swaps in a fresh
        /// CancellationTokenSource after stopping a task, because a cancelled source cannot be
        /// reset.
        /// </summary>
        private Task _taskOfflineSync; CancellationTokenSource _tokenOfflineSync = new();
        /// <summary>
        /// Guards dictOfflineFiles reloads and the swap of _taskOfflineSync and _tokenOfflineSync.
        /// </summary>
        private object offlineLock = new object();

        /// <summary>
        /// The token must exist before the pool, validator and checkInCache are built, since
        /// checkInCache takes it. Initialize runs last, after the validator callbacks are hooked
        /// up. Its bool result is not checked here; failures inside it are only logged.
        /// </summary>
        public CacheManager(ConnectorManager connectorManager, UserParams userParams, SiteParams siteParams, Logger logger = null)
        {
            CancelToken = cancelTokenSource.Token;
            _logger = logger;
            Log = new LoggerInstance(logger, Logger.SubSystem.CacheManager);

            ConnectorManager = connectorManager;
            this.SiteParams = siteParams;
            this.UserParams = userParams;

            filePool = new CacheFilePool(this, Log);
            cacheFileValidator = new CacheFileValidator(siteParams, _logger);
            // The validator calls back into OnFileValidate and OnFileUpdate, which reopen the path
            // through this manager. Queued checks and background refreshes therefore go through
            // the same pool and locks as foreground opens.
            cacheFileValidator.OnFileValidate += OnFileValidate;
            cacheFileValidator.OnFileUpdate += OnFileUpdate;
            // Holds recent check-ins for Graph connectors, keyed by path. MarkFileStaleByPath uses
            // it to ignore a server change whose time matches our own check-in.
            checkInCache = new ObjectCache<CheckInEventArgs>(CancelToken, Log);
            checkInCache.CloseToPurgeInterval = 20;
            checkInCache.OnObjectRemoved += OnCheckInRemoved;
            Initialize();
        }

        /// <summary>
        /// Order matters. The main token is cancelled first so the monitor and any loops stop, then
        /// the pool and validator are shut down. The offline token is cancelled before
        /// StopOfflineSync waits on that task, so the wait can end.
        /// </summary>
        public void Shutdown()
        {
            cancelTokenSource.Cancel();
            filePool.Dispose();

            cacheFileValidator.Shutdown();
            _tokenOfflineSync.Cancel();
            StopOfflineSync();
        }

        /// <summary>
        /// The server change-tracking state. MonitorFileChangesOnServer loads it from the database,
        /// hands it to the connector on each poll, takes back the updated copy and saves it after
        /// every poll.
        /// </summary>
        FileChangeInfo ChangeInfo { get; set; } = new FileChangeInfo();
        public event OnFileAddedToCacheHandler OnFileAddedToCache;

        public LoggerInstance GetLoggerInstance() { return Log; }

        /// <summary>
        /// Returns false if any step throws, and the error is logged. Later steps depend on earlier
        /// ones: the database must exist before the flush-token check, the offline list must be
        /// loaded before flushing so offline items are kept, and cacheContents must be counted
        /// before FlushFiles and PurgeCacheByLimits adjust it.
        /// </summary>
        public bool Initialize()
        {
            bool result = false;
            try
            {
                UserParams.CreateDirectories();

                // A site-level CacheFolder is used as the root as is. Otherwise the root is the
                // user cache folder plus the site name, so with SiteName "Work" the root becomes
                // "<user cache folder>/Work" and each site gets its own tree.
                if (!string.IsNullOrEmpty(SiteParams.CacheFolder))
                    _cacheRootFolder = Utility.MacroSubstitute(SiteParams.CacheFolder);
                else
                    _cacheRootFolder = Utility.Combine(Utility.MacroSubstitute(UserParams.CacheFolder), SiteParams.SiteName);

                CacheFilesFolder = Utility.Combine(_cacheRootFolder, "Files");
                CacheListingsFolder = Utility.Combine(_cacheRootFolder, "Folders");
                var dbFile = Utility.Combine(_cacheRootFolder, "CacheDatabase.db");


                // Deletes the whole root, database file included. The database created next is
                // then new, which also triggers the deletion of the Files and Folders subfolders
                // below.
                if (SiteParams.FlushCacheOnConnect)
                {
                    Log.Info("Flushing cache folder at connect time");
                    try
                    {
                        Directory.Delete(_cacheRootFolder, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to delete existing cache folder", ex);
                    }
                }

                // CreateDirectory does nothing if the folder exists, so this is needed only after
                // a flush or on first run.
                Directory.CreateDirectory(_cacheRootFolder);

                CacheDatabase = new CacheDatabase(dbFile, _logger, CancelToken);
                // isNewDatabase tells whether the database file had to be created. Without a
                // matching database, any existing content and listing files could not be tied to
                // rows, so they are deleted.
                CacheDatabase.Initialize(out var isNewDatabase);

                // Called before the delete check because it also records the new settings token.
                // The token must be saved even when the database is new.
                var siteParamsRequireFlushBeforeUse = SiteChangesRequireFlush();
                if (isNewDatabase || siteParamsRequireFlushBeforeUse)
                {
                    try
                    {
                        Directory.Delete(CacheFilesFolder, true);
                        Directory.Delete(CacheListingsFolder, true);
                    }
                    catch (Exception ex)
                    {
                        // A missing folder also lands here (for example, on first run). That is
                        // why it is logged at Info level and the steps continue.
                        Log.Info("Failed to delete existing cache folder '" + CacheFilesFolder + "' Message: " + ex.Message);
                    }
                }
                // Recreated here whether or not the delete above succeeded.
                Directory.CreateDirectory(CacheFilesFolder);
                Directory.CreateDirectory(CacheListingsFolder);

                // Keeps cacheContents counts in step as FileOpenByParentId adds new rows.
                OnFileAddedToCache += OnFileAddedToCacheHandler;

                cacheFileValidator.Initalize();

                // Loaded before any flush or purge runs, because CanBeFlushed looks up this list
                // to keep offline items on disk.
                OfflineFilesLoad();

                // Counts come from database rows, not from scanning disk. The add and remove
                // handlers then adjust this object incrementally.
                cacheContents = GetStateOfCache();

                var flushFilesOnConnect = SiteParams.CacheParams.File.FlushOnConnect;
                var flushDirsOnConnect = SiteParams.CacheParams.Directory.FlushOnConnect;

                // A cache type is flushed if flush-on-connect is set or if that type of caching is
                // disabled. For example, with File.Enable false and no flush flags, all file rows
                // are flushed and directory rows are kept.
                FlushFiles(flushFilesOnConnect || !SiteParams.CacheParams.File.Enable, flushDirsOnConnect || !SiteParams.CacheParams.Directory.Enable);
                // Runs synchronously here, so startup finishes only after the cache is back within
                // its limits.
                PurgeCacheByLimits();

                // Polling needs both the site setting and a connector that supports change lists.
                // It is also switched off when neither files nor directories are cached, since
                // there would be nothing to mark stale.
                var serverChangeListEnabled = SiteParams.CacheParams.ServerChangeListEnable && SiteParams.ConnectorSupportsChangeList;
                // if caching is disabled we don't need to monitor file change
                if (!SiteParams.CacheParams.File.Enable && !SiteParams.CacheParams.Directory.Enable)
                    serverChangeListEnabled = false;
                if (serverChangeListEnabled)
                {
                    // LongRunning gives the polling loop its own thread instead of tying up a pool
                    // thread for the app's lifetime.
                    _taskMonitor = Task.Factory.StartNew(() => MonitorFileChangesOnServer(), 
                        cancelTokenSource.Token, 
                        TaskCreationOptions.LongRunning, 
                        TaskScheduler.Default);
                }
                // Starts the offline download after the default 15-second delay, so startup is not
                // slowed by downloads.
                OfflineFilesInitialize();

                if (!string.IsNullOrEmpty(SiteParams.LocalOnlyFilterList))
                {
                    localFilesOnlyList = SiteParams.LocalOnlyFilterList.Split(',');
                }


                result = true;
            }
            catch(Exception ex)
            {
                Log.Error("Unable to initialize cache manager", ex);
            }

            return result;
        }

        /// <summary>
        /// Raises OnNotifyChangeDirectory, if anyone has subscribed, with the path of the folder
        /// whose contents changed.
        /// </summary>
        public void NotifyDirectoryChange(string fileSpec)
        {
            if (OnNotifyChangeDirectory != null)
                OnNotifyChangeDirectory(fileSpec);
        }

        /// <summary>
        /// Compares the site's ChangeTokenForSettings with the one saved in the database. With no
        /// token set in the site params, this returns false and saves nothing.
        /// </summary>
        public bool SiteChangesRequireFlush()
        {
            if (string.IsNullOrEmpty(SiteParams.ChangeTokenForSettings))
                return false;
            string tokenSaved = CacheDatabase.GetSetting("SiteParamsToken");
            string tokenIn = string.Empty;
            if (SiteParams.ChangeTokenForSettings != null)
                tokenIn = SiteParams.ChangeTokenForSettings;
            if (tokenIn != tokenSaved)
            {
                // On a mismatch, the new token is stored and the saved FileChangeInfo is cleared.
                // Change polling then starts fresh against the flushed cache, instead of resuming
                // from state that belonged to the old settings.
                Log.Info("Site settings have changed which require a cache flush params token: " + tokenIn + " database token: " + tokenSaved);
                var dontmatter = CacheDatabase.SetSetting("SiteParamsToken", tokenIn);
                dontmatter = CacheDatabase.SetSetting("FileChangeInfo", string.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The result depends only on SiteParams.DriveReadOnly. Both arguments are accepted but not
        /// consulted.
        /// </summary>
        public bool IsModifyAllowed(string fileSpec, bool isDirectory)
        {
            bool result = true;
            if (SiteParams.DriveReadOnly)
                result = false;
            return result;
        }


        /// <summary>
        /// Creates a file or directory by walking the path with CreatingFile set, so the walk fails
        /// with FileAlreadyExists if the leaf is already listed. On success the caller owns f and
        /// must pass it to FileClose.
        /// </summary>
        public WDResult FileCreate(string fileSpec, out CacheFile f, bool isDirectory)
        {
            string fileId = string.Empty;
            const CacheManager.OpenOptions creationOptions = CacheManager.OpenOptions.CreatingFile;
            WDResult result;

            f = null;

            Log.Verbose($"=> FileCreate('{fileSpec}')");

            var options = creationOptions;
            // The flags combine: CreatingFile | FileIsADirectory = 12. The walk then creates the
            // folder on the server as well.
            if (isDirectory)
                options |= CacheManager.OpenOptions.FileIsADirectory;

            if (!IsModifyAllowed(fileSpec, isDirectory))
            {
                result = WDResult.Fail(WDErrorCode.AccessDenied, "Create for file '" + fileSpec + "' not allowed, drive is set to read-only");
            }
            else
            {
                result = OpenFileByDirWalk(fileSpec, out f, options);
            }

            if (result.Success)
            {
                // Only files get Overwrite. Both files and directories get the Archive attribute,
                // and the server id is read back for the exit log.
                if (f.IsFile)
                    f.Overwrite();
                f.CacheInfo.FileInfo.FileAttributes |= FileAttributes.Archive;
                fileId = f.CacheInfo.FileInfo.ServerFileId;
            }
            else
            {
                Log.Info("FileCreate failed, error=" + result.GetResultString());
            }

            Log.Debug($"<= FileCreate('{fileSpec}' id={fileId}) returned {result.GetResultString()}");
            return result;
        }

        /// <summary>
        /// A thin wrapper over OpenFileByDirWalk. Options such as OpenOnlyIfCacheFileExists stop
        /// the walk from creating cache rows for items never cached before. A successful result
        /// leaves f open for the caller to close.
        /// </summary>
        public WDResult FileOpen(string fileSpec, out CacheFile f, CacheManager.OpenOptions openOptions = CacheManager.OpenOptions.None)
        {
            Log.Debug($"=> FileOpen('{fileSpec}')");
            f = null;

            var result = OpenFileByDirWalk(fileSpec, out f, openOptions);

            Log.Debug($"<= FileOpen('{fileSpec}') size: {f?.CacheInfo.FileInfo.FileLength ?? 0} returned {result.GetResultString()}");
            return result;
        }

        /// Called by Connector with information about a file on the server that was deleted or
        /// changed. We use this to report changes to those files as triggered from outside the
        /// software, i.e. something changed on the server.
        public void MarkFileStaleByPath(string fileSpec, ConnectorFileInfo remoteFileInfo, out bool ignoreChangedFile)
        {
            // Opens with OpenOnlyIfCacheFileExists, so a change to an item we never cached returns
            // with nothing done. ignoreChangedFile tells CheckFileChangesOnServer whether to leave
            // the parent folder alone. The finally block closes the file on every path out,
            // including early returns.
            CacheFile cacheFile = null;
            try
            {
                ignoreChangedFile = false;
                if (!FileOpen(fileSpec, out cacheFile, CacheManager.OpenOptions.OpenOnlyIfCacheFileExists).Success)
                {
                    return;
                }

                bool markStale = true;

                // When caching of this item's type is disabled, nothing is marked, and
                // ignoreChangedFile stays false, so the parent folder is still refreshed.
                if (cacheFile.CacheInfo.FileInfo.IsDirectory && !SiteParams.CacheParams.Directory.Enable)
                    return;
                if (cacheFile.CacheInfo.FileInfo.IsFile && !SiteParams.CacheParams.File.Enable)
                    return;

                // SharePoint Online root is a invalid item, effectively makes the root directory invisible in the users sub-folder
                if (SiteParams.IsConnectorSharePointOnline && Utility.IsRootFolder(fileSpec) && 
                                                                (!SiteParams.RootFolderEnable || string.IsNullOrEmpty(SiteParams.RootFolderServerId)))
                {
                    // This returns before any file check, and ignoreChangedFile is true, so the
                    // caller does not queue the parent folder either.
                    Log.Info("Ignore change on SharePoint Online root directory");
                    ignoreChangedFile = true;
                    return;
                }

                // Only files are compared against the reported change. Directories fall through
                // and are marked stale without a time check.
                if (cacheFile.CacheInfo.FileInfo.IsFile)
                {
                    var filelengthInCache = cacheFile.CacheInfo.FileInfo.FileLength;
                    var reportedFileLength = remoteFileInfo.FileLength;
                    bool isFileLengthEqual = true;
                    // A reported length of -1 means the connector did not supply one. The
                    // comparison then rests on the modification time alone.
                    if (reportedFileLength != -1)
                    {
                        // make sure the reported length is the same as our length
                        isFileLengthEqual = reportedFileLength == filelengthInCache;
                    }

                    Log.Info($"compare change time {fileSpec} IsModified: {cacheFile.Modified} " +
                                                                 $"CurrentLength: {filelengthInCache} " +
                                                                 $"ReportedLength: {reportedFileLength} " +
                                                                 $"ReportedChange: {remoteFileInfo.LastModifiedTime.ToLocalTime()} " +
                                                                 $"ServerModTimeWhenCached: {cacheFile.CacheInfo.ServerModTimeWhenCached.ToLocalTime()} " +
                                                                 $"Cache modified time: {cacheFile.CacheInfo.FileInfo.LastModifiedTimeLocal}");

                    // A locally modified file is not replaced by the server copy here. Marking it
                    // stale could lose unsynced edits.
                    if (cacheFile.Modified)
                    {
                        Log.Info($"Ignoring modified file '{fileSpec}' that changed on server");
                        ignoreChangedFile = true;
                        return;
                    }

                    // this is a new file that has not yet been uploaded to the server so we can ignore the file change
                    if (cacheFile.CacheInfo.ServerModTimeWhenCached == DateTime.MinValue && cacheFile.CacheInfo.FileInfo.IsFile)
                    {
                        Log.Info($"Ignoring changed file '{fileSpec}' since it hasn't been uploaded to server yet");
                        ignoreChangedFile = true;
                        return;
                    }

                    // The tolerance passed to Utility.TimesAreEqual for comparing our cached
                    // server time with the reported one. Graph connectors get 5 instead of 3.
                    int intervalSeconds = 3;
                    if (SiteParams.IsConnectorGraph)
                        intervalSeconds = 5;
                    if (remoteFileInfo != null && isFileLengthEqual && 
                        Utility.TimesAreEqual(cacheFile.CacheInfo.ServerModTimeWhenCached, remoteFileInfo.LastModifiedTime, intervalSeconds))
                    {
                        Log.Info($"Ignoring changed file '{fileSpec}' modified: {remoteFileInfo.LastModifiedTime.ToLocalTime()} since it matches our server mod time when cached: {cacheFile.CacheInfo.ServerModTimeWhenCached.ToLocalTime()}");
                        ignoreChangedFile = true;
                        // This does not return yet: the check-in test below still runs, and it
                        // also logs when it matches. The markStale check after the block then ends
                        // the call.
                        markStale = false;
                    }

                    // The time we recorded when checking the file in. If the server's change time
                    // matches it, the change is our own check-in coming back.
                    DateTime time = DateTime.MinValue;
                    if (SiteParams.IsConnectorGraph && GetCheckInTime(fileSpec, ref time) && remoteFileInfo != null &&
                        Utility.TimesAreEqual(time, remoteFileInfo.LastModifiedTime, 5))
                    {
                        Log.Info($"Ignoring checked in file '{fileSpec}' checkInTime: {time.ToLocalTime()} change time: {remoteFileInfo.LastModifiedTime.ToLocalTime()}");
                        ignoreChangedFile = true;
                        return;
                    }

                }
                if (markStale == false)
                {
                    ignoreChangedFile = true;
                    return;
                }
                
                // Only used for the log line that follows.
                var last = DateTime.UtcNow.Subtract(cacheFile.CacheInfo.LastUsedTime);
                bool updateFile = false;
                Log.Info($"Last time '{cacheFile.CacheInfo.FileSpec}' was used '{Utility.FormatDateTime(cacheFile.CacheInfo.LastUsedTime)}' Interval: {last.ToString()} Modified: {cacheFile.Modified}");

                // Even when background updating is on, only directories are refreshed right away.
                // Files are just marked stale and fetched again on next use.
                if (cacheFile.CacheParams.UpdateStaleFilesInBackground)
                {
                    if (cacheFile.IsFile)
                        updateFile = false;
                    else if (cacheFile.IsDirectory)
                        updateFile = true;

                }
                if (remoteFileInfo != null)
                    Log.Info($"Marking cached file stale '{cacheFile.CacheInfo.FileSpec}' Update={updateFile} Modified Time When Cached: {cacheFile.CacheInfo.ServerModTimeWhenCached.ToLocalTime()} Server Modified(change): {remoteFileInfo.LastModifiedTimeLocal}");
                else
                    Log.Info($"Marking cached file stale '{cacheFile.CacheInfo.FileSpec}' Update={updateFile}");
                // The change's time and length (-1: unknown) are kept, so the next refresh of the
                // row and listing writes them, not the cached ones.
                if (remoteFileInfo != null && cacheFile.IsFile)
                {
                    cacheFile.CacheInfo.FileInfo.LastModifiedTime = remoteFileInfo.LastModifiedTime;
                    if (remoteFileInfo.FileLength != -1)
                        cacheFile.CacheInfo.FileInfo.FileLength = remoteFileInfo.FileLength;
                }
                // SetStale runs before the background update, so the update runs against an entry
                // already marked stale.
                cacheFile.SetStale();
                if (updateFile)
                    cacheFile.UpdateFileInBackground();
            }
            finally
            {
                if (cacheFile != null)
                {
                    FileClose(cacheFile);
                }
            }
        }

        /// <summary>
        /// Fills info (passed by ref) from the pool copy if one is open, because that copy may be
        /// newer than the database row. Otherwise it looks the name up in the database. Unlike
        /// FileOpenByParentId, this never creates a row or a pool entry.
        /// </summary>
        private bool FileGetCacheInfoByParentId(ref CacheInfo info)
        {
            bool result = false;

            CacheFile openedFile = null;

            lock (myLock)
            {
                // first see if it's already in our local file cache, if so it will be the most up to date
                if (filePool.Open(info.FileSpec, out openedFile))
                {
                    // A clone is used, so the caller's info does not share state with the open
                    // pool object, which is closed below.
                    info = openedFile.CacheInfo.Clone();
                    result = true;
                    // Leaving through the label still releases the lock, since goto out of a lock
                    // block ends the Monitor section. The close then happens outside the lock.
                    goto Exit;
                }

                // if not in our local cache, just look up the file.  Don't create a cache file
                result = CacheDatabase.FileFind(info.FileInfo.FileName, ref info);

            }

        Exit:
            if (openedFile != null)
                FileClose(openedFile);
            return result;
        }

        /// <summary>
        /// Looks only in the open-file pool by database FileId. FlushFileByFileId uses it to tell
        /// whether a row's file is in use.
        /// </summary>
        public bool FileOpenByFileId(long fileId, out CacheFile f)
        {
            bool result = false;
            f = null;

            lock (myLock)
            {
                result = filePool.OpenById(fileId, out f);
            }
            return result;
        }

        /// <summary>
        /// Looks only in the open-file pool by server id. Nothing is loaded from the database.
        /// </summary>
        public bool FileOpenByServerFileId(string serverFileId, out CacheFile f)
        {
            bool result = false;
            f = null;

            lock (myLock)
            {
                result = filePool.OpenByServerFileId(serverFileId, out f);
            }
            return result;
        }


        /// <summary>
        /// Opens the CacheFile for info.FileSpec. The pool is checked first. Next, either an
        /// existing database row is required (OpenOnlyIfCacheFileExists) or one is found or
        /// created. The file is then added to the pool with its offline flags set. notInCache
        /// becomes true only when a new row was created.
        /// </summary>
        private bool FileOpenByParentId(CacheInfo info, out CacheFile f, CacheManager.OpenOptions openOptions = CacheManager.OpenOptions.None)
        {
            bool result = false;
            bool notInCache = false;
            bool fileCreated = false;

            f = null;

            lock (myLock)
            {
                // first see if it's already in our local file cache, it's possible while we were waiting on the lock another file was created
                result = filePool.Open(info.FileSpec, out f);
                // OpenOnlyIfAlreadyInMemory ends the open here when the pool has no entry, without
                // touching the database.
                if (!result && !openOptions.HasFlag(CacheManager.OpenOptions.OpenOnlyIfAlreadyInMemory))
                {
                    // if not in our local cache, see if open is supposed to create a new file in the cache if it's not there.
                    if (openOptions.HasFlag(CacheManager.OpenOptions.OpenOnlyIfCacheFileExists))
                    {
                        // this is a non-create open, browsing a file or directory, and we don't want to
                        // create information about a file in the cache we only want to know about cached files
                        if (CacheDatabase.FileFind(info.FileInfo.FileName, ref info) == false)
                        {
                            // Returning from inside the lock leaves f null and releases the lock.
                            // No added-to-cache event is raised, because nothing was created.
                            return false;
                        }
                    }
                    else
                    {
                        // The name is looked up under the parent id that the caller put in info.
                        // If there is no row, one is made and notInCache is set, so the added
                        // event below fires once per new row.
                        CacheDatabase.FileFindOrCreate(info.FileInfo.FileName, ref info, ref notInCache);
                    }

                    // The offline flags are taken from the in-memory offline list, so a newly
                    // opened item knows whether it may be flushed.
                    if (IsFileOffline(info.FileSpec, out var isOff, out var isChild))
                    {
                        info.IsOffline = isOff;
                        info.IsOfflineChild = isChild;
                    }

                    Log.Debug($"Load/Created cache file '{info.FileInfo.FileName}' isOffline={info.IsOffline} OfflineChild={info.IsOfflineChild} created {notInCache}");
                    result = filePool.OpenOrCreate(info.FileSpec, notInCache, info, openOptions, out f, out fileCreated);
                }
            }

            // Raised after the lock is released, so handlers that touch cacheContents or log do
            // not run while myLock is held.
            if (notInCache)
                NotifyFileAddedToCache(info);

            return result;
        }

        /// <summary>
        /// Every successful open must be matched by one FileClose. The pool is updated under
        /// myLock, and the result is always Ok.
        /// </summary>
        public WDResult FileClose(CacheFile file)
        {
            string fileSpec = file.CacheInfo.FileSpec;

            Log.Debug($"=> FileClose('{fileSpec}')");

            lock (myLock)
            {
                filePool.Close(file);
            }

            Log.Debug($"<= FileClose('{fileSpec}')");
            return WDResult.Ok();
        }

        /// <summary>
        /// Looks up a child's info through its parent. The parent is opened by path and must be a
        /// directory. The child comes from the pool or database if cached, otherwise from the
        /// parent's listing. A name that is in neither gives FileNotFound. The returned info is a
        /// new object that the caller owns; nothing stays open.
        /// </summary>
        public WDResult FileGetInfo(string fileSpec, out CacheInfo info)
        {
            CacheFile file = null;
            string parentPath = Utility.GetParentDirectory(fileSpec);
            bool isRoot = Utility.IsRootFolder(fileSpec);

            info = null;

            Log.Debug($"=> FileGetInfo('{fileSpec}')");

            // When FileOpen fails, its result is returned as is and info stays null.
            WDResult wdResult = FileOpen(parentPath, out file);
            if (wdResult.Success)
            {
                try
                {
                    if (file.IsDirectory == false)
                    {
                        wdResult = WDResult.Fail(WDErrorCode.InvalidPath, "File '" + fileSpec + "' is not a valid path");
                        // The jump goes through the finally block, which closes the parent before
                        // the label is reached.
                        goto Exit;
                    }

                    // For the root path, the parent path resolves to the root itself, so the
                    // opened directory's info is the answer.
                    if (isRoot)
                    {
                        info = file.CacheInfo.Clone();
                        goto Exit;
                    }

                    info = new CacheInfo();

                    // the parentId is our parent, it is not the same as the fileId which is our id in the database
                    info.ParentFileId = file.CacheInfo.FileId;

                    var name = Utility.GetFileName(fileSpec);
                    info.FileSpec = Utility.Combine(file.CacheInfo.FileSpec, name);
                    info.FileInfo.FileName = name;

                    if (FileGetCacheInfoByParentId(ref info) == false)
                    {
                        // An item with no cache row is still reported from the parent's listing
                        // entry, so uncached files can be queried without being downloaded.
                        CacheDirectory cacheDirectory = file.GetDirectory();
                        if (cacheDirectory.FileFind(name, out var fileInfo) == false)
                        {
                            Log.Debug($"File {name} not found in folder listing {parentPath}");
                            wdResult = WDResult.Fail(WDErrorCode.FileNotFound, $"File '{fileSpec}' was not found");
                            goto Exit;
                        }
                        info.FileInfo = fileInfo;
                    }
                    else
                    {
                        CacheFile file2 = null;
                        // When stale files are not refreshed in the background, the cached file is
                        // opened to revalidate it. This keeps the reported length and time in line
                        // with the server.
                        if (info.IsFile && !SiteParams.CacheParams.File.UpdateStaleFilesInBackground && FileOpen(info.FileSpec, out file2, CacheManager.OpenOptions.OpenOnlyIfCacheFileExists).Success)
                        {
                            // this is needed in case the file has changed on the server with a different length
                            file2.DoValidationCheck();
                            Log.Debug($"After DoValidationCheck file Length: { file2.CacheInfo.FileInfo.FileLength }");
                            info.FileInfo.FileLength = file2.CacheInfo.FileInfo.FileLength;
                            info.FileInfo.LastModifiedTime = file2.CacheInfo.FileInfo.LastModifiedTime;
                            FileClose(file2);
                        }
                    }
                    // The spec is rebuilt from the parent's spec and the listed name. A request
                    // for "\foo\README.TXT" that matches "readme.txt" therefore returns
                    // "\foo\readme.txt".
                    info.FileSpec = Utility.Combine(file.CacheInfo.FileSpec, info.FileInfo.FileName);
                }
                finally
                {
                    if (file != null)
                        FileClose(file);
                    Log.Debug($"<= FileGetInfo('{fileSpec}' Length: {info?.FileInfo.FileLength ?? 0 }) return ({wdResult.GetResultString()})");
                }
            }

        Exit:

            return wdResult;
        }
        /// <summary>
        /// Deletes a file or empty directory. The name must be in the parent's listing. If a cache
        /// entry exists, removal goes through it. Otherwise it goes straight to the server, unless
        /// the name is local-only. Both handles are closed in finally.
        /// </summary>
        public WDResult FileDelete(string fileSpec)
        {
            CacheFile fParent = null;
            CacheFile f = null;
            string parentPath = Utility.GetParentDirectory(fileSpec);
            WDResult wdResult = WDResult.Ok();

            try
            {
                Log.Debug($"=> FileDelete('{fileSpec}')");

                wdResult = FileOpen(parentPath, out fParent);

                if (wdResult.Success)
                {
                    string name = Path.GetFileName(fileSpec);
                    // The listing lookup decides existence, so an item the server lists but the
                    // cache never opened can still be deleted.
                    if (fParent.GetDirectory().FileFind(name, out var fileInfo) == false)
                    {
                        return wdResult = WDResult.Fail(WDErrorCode.FileNotFound, $"File '{fileSpec}' was not found");
                    }

                    if (!IsModifyAllowed(fileSpec, fileInfo.IsDirectory))
                    {
                        return wdResult = WDResult.Fail(WDErrorCode.AccessDenied, "Delete on '" + fileSpec + "' not allowed, drive is set to read-only");
                    }

                    CacheInfo info = new CacheInfo();
                    info.FileSpec = Utility.Combine(fParent.CacheInfo.FileSpec, fileInfo.FileName);
                    info.FileInfo = fileInfo;
                    info.ParentFileId = fParent.CacheInfo.FileId;

                    // Files are opened only if they already have a cache row, so deleting an
                    // uncached file does not create a row just to remove it. Directories are
                    // opened with None, which may create a row, since the emptiness check below
                    // needs an open directory.
                    CacheManager.OpenOptions openOptions = CacheManager.OpenOptions.None;
                    if (fileInfo.IsFile)
                        openOptions = CacheManager.OpenOptions.OpenOnlyIfCacheFileExists;

                    WDResult wdResultOpen = FileOpen(info.FileSpec, out f, openOptions);

                    if (fileInfo.IsDirectory)
                    {
                        if (wdResultOpen.Success == false)
                        {
                            return wdResult = WDResult.Fail(WDErrorCode.AccessDenied, $"Error opening directory cache file to be delted '{info.FileSpec}'");
                        }

                        // Non-empty directories are refused. Deletion covers one level only, never
                        // a whole subtree.
                        if (f.IsDirectoryEmpty() == false)
                        {
                            var msg = $"Directory is not empty, preventing delete '{info.FileSpec}'";
                            Log.Error(msg);
                            return wdResult = WDResult.Fail(WDErrorCode.DirectoryNotEmpty, msg);                            
                        }
                    }
                    bool deleted = false;
                    // Names matched by IsFileNameLocalOnly never exist on the server, so only
                    // local state is removed. With no cache entry, deleted stays false and the
                    // call still succeeds.
                    var updateServer = !IsFileNameLocalOnly(fileSpec, fileInfo.IsDirectory);
                    if (wdResultOpen.Success)
                    {
                        deleted = f.Delete(updateServer);
                    }
                    else
                    {
                        // No cache entry: a connector is built from the listing info alone and the
                        // server item is deleted directly.
                        if (updateServer)
                        {
                            using (ConnectorContext context = new ConnectorContext(ConnectorManager))
                            {
                                Connector connector = context.Connector;
                                ConnectorUtils.FileInfoToConnectorInfo(info.FileSpec, info.FileInfo, ref connector.RemoteFileInfo);
                                if (info.FileInfo.IsDirectory)
                                    deleted = connector.DirectoryDelete();
                                else
                                    deleted = connector.FileDelete();
                            }
                        }
                    }
                    if (deleted == false && updateServer)
                    {
                        return wdResult = WDResult.Fail(WDErrorCode.AccessDenied, $"Deletion of '{fileSpec}' failed on the server.");                        
                    }
                    else
                    {
                        // The directory-change notice is raised only on Windows.
                        if (Utility.IsWindows())
                            NotifyDirectoryChange(parentPath);
                    }

                }
            }
            finally
            {
                if (f != null)
                    FileClose(f);
                if (fParent != null)
                    FileClose(fParent);
                Log.Debug($"<= FileDelete('{fileSpec}') returned {wdResult.GetResultString()}");
            }
            return wdResult;
        }

        /// <summary>
        /// Builds the CacheInfo for one step of the walk from a template. The template is cloned,
        /// then given the spec, the parent id and a clone of the listing entry. The name is taken
        /// from the spec, and the state is Complete for a newly created file or Invalid otherwise.
        /// </summary>
        private bool FileOpenByParentId(CacheInfo info, string fileSpec, long parentFileId, out CacheFile file,
                            WebDriveFileInfo fileInfo = null, CacheManager.OpenOptions openOptions = CacheManager.OpenOptions.None, bool creatingFile = false)
        {
            // Cloning keeps the dir walk's shared template unchanged, since the same info is
            // passed for every path segment.
            CacheInfo cacheInfo = info.Clone();

            cacheInfo.FileSpec = fileSpec;
            cacheInfo.ParentFileId = parentFileId;
            if (fileInfo != null)
                cacheInfo.FileInfo = fileInfo.Clone();

            // The root has no last path segment, so its name is set to the separator itself.
            if (Utility.IsRootFolder(cacheInfo.FileSpec))
            {
                cacheInfo.FileInfo.FileName = RootFolder;
            }
            else
                cacheInfo.FileInfo.FileName = Path.GetFileName(cacheInfo.FileSpec);

            // Invalid means the content still has to be fetched. A file just created is empty by
            // definition, so it is Complete from the start.
            cacheInfo.SetState(creatingFile ? CacheInfo.ContentState.Complete : CacheInfo.ContentState.Invalid);

            return FileOpenByParentId(cacheInfo, out file, openOptions);
        }

        //OpenFileByDirWalk - this function is called when we need open a file managed by the cache.  We
        //       take a path passed in, and carefully walk the entire folder path opening each folder as we go.
        //       When we reach the end, if we find what we're looking for, we open that object and return it.
        //
        //       Examples:
        //
        //              \foo\bar\x1.txt - walk to \foo (found on side effect of walking to bar), walk to \foo\bar (found on
        //                  side effect of walking to x1.txt), walk to \foo\bar\x1.txt.  If
        //                        found open it, return it
        //              \foo\bar\boo    - walk to \foo, walk to \foo\bar founed how on side effect of walking to boo, look for boo in foo\bar
        //                        if found open it, return it, done
        //                      \foo\x.txt      - walk to \foo, look for x.txt in \foo
        //
        // Let's say you have a path that is: \foo\bar\x.txt and \foo\bar\boo
        //
        //              The algorthm works accordingly:
        //
        //                      1) First, open '\' root, go to foo.  At this point we haven't opened a "leaf"
        //                              directory, we're still walking the path leading to it (ignoring, of course,
        //                              any opens to 'view' the contents of '\' which is a legit scenario)
        //
        //                      2) open '\foo', we have now changed state from walking to a given leaf directory
        //                              to looking for a target file or folder inside it '\foo'
        //                              from here we locate '\foo\bar' id, and open it
        //                              close '\foo'
        //                              we now have '\foo\bar' opened from the side effect of un-covering it's file id,
        //
        //                      3) look for x.txt..  it's not there, look for boo.. it's there, open it
        //                              close \foo\bar, return success
        //
        //
        private WDResult OpenFileByDirWalk(string filePath, out CacheFile openedFile, CacheManager.OpenOptions openOptions = CacheManager.OpenOptions.None)
        {
            // Both separators are accepted, so "/foo/bar" and "\foo\bar" split into the same
            // segments.
            char[] separators = { '\\', '/' };

            string[] folders;
            CacheInfo info = new CacheInfo();
            string fileSpec = RootFolder;
            string pathNormal;

            bool createFile = false;

            long parentFileId = 0;

            DateTime now;
            CacheFile fileLast = null;
            WDResult rc = WDResult.Fail(WDErrorCode.FileNotFound, "File " + filePath + " not found");

            openedFile = null;

            Log.Debug("=> OpenFileByDirWalk " + filePath);

            try
            {
                // Empty segments are dropped, so a doubled or trailing separator such as
                // "\foo\\bar\" still gives ["foo", "bar"].
                pathNormal = Utility.NormalizePath(filePath);

                folders = pathNormal.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                now = Utility.GetCurrentTime();
                // We just know some things about the root folder, its creation and modify and access
                // dates.  Set those: 
                info.FileSpec = fileSpec;
                // The root gets fixed ids and the current time for all three timestamps, because
                // no server entry describes it.
                info.FileId = RootFolderFileId;
                info.ParentFileId = 0;
                info.FileInfo.FileAttributes = FileAttributes.Directory;
                info.FileInfo.FileName = fileSpec;
                info.FileInfo.CreationTime = now;
                info.FileInfo.LastAccessTime = now;
                info.FileInfo.LastModifiedTime = now;

                // if root folder, open it and exit right away
                if (Utility.IsRootFolder(pathNormal))
                {
                    // The root path never enters the loop. It is opened directly and returned to
                    // the caller open.
                    if (FileOpenByParentId(info, out openedFile, CacheManager.OpenOptions.None) == false)
                    {
                        return rc = WDResult.Fail(WDErrorCode.FileOpenFailure, "Failed to open root directory");
                    }

                    return rc = WDResult.Ok();
                }

                // The first loop pass opens the root with this entry. Each later pass opens the
                // entry that the previous pass found in its parent's listing.
                WebDriveFileInfo webDriveFileInfo = new WebDriveFileInfo();
                webDriveFileInfo.FileName = RootFolder;
                webDriveFileInfo.FileAttributes = FileAttributes.Directory;

                // Trace for "\foo\bar\x.txt": pass 0 opens "\", finds "foo" and sets fileSpec to
                // "\foo". Pass 1 opens "\foo" and finds "bar". Pass 2 opens "\foo\bar" and finds
                // "x.txt". After the loop, "\foo\bar" is still open as fileLast, and the leaf is
                // opened below with bar's FileId as its parent.
                for (int i = 0; i < folders.Length; i++)
                {
                    string folder = folders[i];
                    bool bLast = i == folders.Length - 1 ? true : false;

                    CacheFile cachedFile = null;
                    try
                    {
                        // The entry being opened here is the parent of the segment searched for
                        // next, and parentFileId is the id of that parent's own parent.
                        if (FileOpenByParentId(info, fileSpec, parentFileId, out cachedFile, webDriveFileInfo) == false)
                        {
                            return rc = WDResult.Fail(WDErrorCode.FileOpenFailure, $"Failed to open cache file for '{fileSpec}'");
                        }

                        // parentFileId for the next file we open will be the FileInfo object of the cache file we just opened
                        // since it is the parent of the next file we will look for
                        parentFileId = cachedFile.CacheInfo.FileId;

                        // The server id of this folder is copied onto the child entry as its
                        // parent id. The connector needs it for server calls on the child.
                        var parentServerId = cachedFile.CacheInfo.FileInfo.ServerFileId;

                        // we have to "pay attention" to the id of the root folder as we pass it along.  It's a special case,
                        // since by rule all drives on/od sites have a single root folder owned by the user it's the top of the hierarchy
                        // for all file id's, we have to use it as the parent ID on the next call down the heirarchy.  This has consequences
                        // through the system, one of which is we don't need to re-fetch root folder item's stuff - saves round trips to the 
                        // cloud system

                        // build up a spec of the path, don't use the actual folder itself because we have arrived at that folder as a side effect of
                        // opening a parent directory.  We want to use the actual case that the user gave us by using the file path they passed in
                        if (string.IsNullOrEmpty(parentServerId) && Utility.IsRootFolder(fileSpec) && SiteParams.RootFolderEnable)
                            parentServerId = SiteParams.RootFolderServerId;

                        // the fileSpec for our child will be the same as the parent for this step
                        if (cachedFile.GetDirectory().FileFind(folder, out webDriveFileInfo))
                        {
                            // The child's stored name from the listing is used to extend fileSpec,
                            // so fileSpec ends up with the server's casing.
                            webDriveFileInfo.ServerParentFileId = parentServerId;
                            Log.Debug(string.Format("Found {0} on dir {1} id is {2} Flags {3}", webDriveFileInfo.FileName, fileSpec, webDriveFileInfo.ServerFileId, webDriveFileInfo.Flags));
                            // When the leaf is found with CreatingFile set, createFile stays
                            // false, and the check after the loop turns that into
                            // FileAlreadyExists.
                            fileSpec = Utility.Combine(fileSpec, webDriveFileInfo.FileName);
                            continue;
                        }
                        // if we didn't find the file we're looking for, and it is a "creating file" operation (like replacing the content of an existing file)
                        // then we "move along" since we know the spec/name of the file that will be created
                        else if (bLast && openOptions.HasFlag(CacheManager.OpenOptions.CreatingFile))
                        {
                            // Only the leaf may be missing when creating. A new entry is built
                            // from the caller's segment, with attributes set to Directory when
                            // FileIsADirectory is given.
                            fileSpec = Utility.Combine(fileSpec, folder);
                            webDriveFileInfo = new WebDriveFileInfo();
                            webDriveFileInfo.FileName = folder;
                            webDriveFileInfo.ServerParentFileId = parentServerId;
                            if (openOptions.HasFlag(CacheManager.OpenOptions.FileIsADirectory))
                                webDriveFileInfo.FileAttributes = FileAttributes.Directory;
                            createFile = true;
                            continue;
                        }
                        // we didn't find it, and this is not a "create" operation so this is a 'file not found' error
                        else if (bLast)
                        {
                            // A missing leaf on a plain open is FileNotFound. A missing middle
                            // folder, handled below, is InvalidPath instead.
                            return rc = WDResult.Fail(WDErrorCode.FileNotFound, $"File '{filePath}' was not found");
                        }
                        else
                        {
                            // if we are not on the last element in the path string, this is the hard failure mentioned above,
                            // we just failed to find a folder in our path, which is an indication the path is invalid
                            return rc = WDResult.Fail(WDErrorCode.InvalidPath, $"The path {fileSpec} for file '{filePath}' is not valid");
                        }
                    }
                    finally
                    {
                        // Closes the directory opened in the previous pass and keeps this one, so
                        // at most two directories are open at a time. This also runs on an early
                        // return: the directory just opened becomes fileLast, and the outer
                        // finally closes it.
                        if (fileLast != null)
                        {
                            FileClose(fileLast);
                            fileLast = null;
                        }
                        fileLast = cachedFile;
                    }
                }

                // The target was found, so the create request fails as FileAlreadyExists.
                if (openOptions.HasFlag(CacheManager.OpenOptions.CreatingFile) && createFile == false)
                {
                    return rc = WDResult.Fail(WDErrorCode.FileAlreadyExists, $"Unable to create file '{fileSpec}' because it already exists");
                }
                else if (createFile)
                {
                    // Local-only names skip the server calls below but still get a listing entry
                    // and a cache row.
                    bool localOnly = IsFileNameLocalOnly(fileSpec, openOptions.HasFlag(CacheManager.OpenOptions.FileIsADirectory));
                    webDriveFileInfo.LastModifiedTime = now;
                    webDriveFileInfo.CreationTime = now;
                    webDriveFileInfo.LastAccessTime = now;
                    
                    // fileLast is the leaf's parent directory, still open from the last pass. A
                    // non-local item may not be created inside a folder flagged as shared with me.
                    if (fileLast.CacheInfo.FileInfo.IsSharedWithMe && !localOnly)
                    {
                        return rc = WDResult.Fail(WDErrorCode.AccessDenied, "Create file '" + pathNormal + "' not allowed in Shared with Me folder");
                    }
                    // we are creating a file, we need to create the directory entry for this item both on/in the server as well as the file/folder locally
                    if (openOptions.HasFlag(CacheManager.OpenOptions.FileIsADirectory))
                    {
                        // The server folder is made before the local listing entry, so a server
                        // failure leaves no local trace. On success, webDriveFileInfo receives the
                        // new server id.
                        if (!localOnly && CreateRemoteDirectory(fileSpec, ref webDriveFileInfo) == false)
                        {
                            return rc = WDResult.Fail(WDErrorCode.ServerCreateDirectoryFailed, $"Failed to create directory '{fileSpec}' on the server");
                        }

                    }
                    // The process we have to go through:
                    // 1) Update the folder we're going to create this file inside -- we do this first, in case we cant' not complete the
                    //    operation, we don't want to upload the new file.  We just want to bail out
                    // 2) create a directory object on the server -- again, update the server before the local cache, in case we can't complete the operation
                    // 3) create an empty file in the local cache
                    // 4) open it
                    if (fileLast.GetDirectory().FileCreate(webDriveFileInfo, FileAddMode.Insert) == false)
                    {
                        // If the parent listing cannot be updated, no cache row is created for the
                        // new item.
                        return rc = WDResult.Fail(WDErrorCode.FileOpenFailure, $"Failed to create file '{fileSpec}' due to failure to update parent directory");
                    }

                    // we have to turn on this flag, so the correct cache file info gets changed when we open the file below
                    info.ChangeState(CacheInfo.ContentState.Complete, true);

                    // New files are flagged SyncNeeded, and CanBeFlushed refuses to flush rows
                    // with that flag.
                    if (!openOptions.HasFlag(CacheManager.OpenOptions.FileIsADirectory))
                        info.SyncNeeded = true;
                }

                // The leaf is opened under the last parent's FileId. Passing createFile sets the
                // Complete state, so an empty new file is not fetched from the server.
                if (FileOpenByParentId(info, fileSpec, parentFileId, out openedFile, webDriveFileInfo, openOptions, createFile) == false)
                {
                    return rc = WDResult.Fail(WDErrorCode.FileOpenFailure, $"Failed to open file '{fileSpec}'");
                }

                rc = WDResult.Ok();

            }
            finally
            {  
                if (fileLast != null)
                {
                    FileClose(fileLast);
                    fileLast = null;
                }
                Log.Debug($"<= OpenFileByDirWalk '{filePath}'");
            }


            return rc;

        }

        /// <summary>
        /// Decides whether a name should stay only on this machine. Temporary-file rules apply only
        /// when CacheTemporaryOfficeFiles is set or the connector is Dropbox. Separately, any
        /// pattern in LocalOnlyFilterList can match. For example, "~$Report.docx" starts with '~'
        /// and "Data.TMP" ends in ".tmp" regardless of case, so both are local-only under the first
        /// rule.
        /// </summary>
        public bool IsFileNameLocalOnly(string fileSpec, bool isDirectory)
        {
            bool localOnly = false;
            var isWindows = Utility.IsWindows();
            var name = Utility.GetFileName(fileSpec);
            if (SiteParams.CacheTemporaryOfficeFiles || SiteParams.IsConnectorDropbox)
            {
                // Only the file name is checked here. The non-Windows checks below search the
                // whole spec for the ".sb-" markers.
                if (name.ToLower().EndsWith(".tmp") || name.StartsWith('~'))
                    localOnly = true;
                if (!isWindows)
                {
                    // temp files for office 365 look like this on MAC, don't upload them to the server
                    if (fileSpec.Contains(".docx.sb-") ||
                        fileSpec.Contains(".xlsx.sb-") ||
                        fileSpec.Contains(".pptx.sb-") ||
                        fileSpec.Contains(".doc.sb-") ||
                        fileSpec.Contains(".xls.sb-") ||
                        fileSpec.Contains(".docm.sb-") ||
                        fileSpec.Contains(".xlsm.sb-") ||
                        fileSpec.Contains(".pptm.sb-"))
                    {
                        localOnly = true;
                    }
                }
            }
            // Patterns are matched against the file name only, not the folder path. Any single
            // match makes the item local-only.
            if (!string.IsNullOrEmpty(SiteParams.LocalOnlyFilterList))
            {
                foreach (string item in localFilesOnlyList)
                {
                    if (Utility.FileMatchesPattern(item.Trim(), name))
                        localOnly = true;
                }
            }
            return localOnly;
        }

        /// <summary>
        /// Creates the folder on the server through a connector built for this call. On success the
        /// server's new id is written back into fileInfo, so the listing entry and cache row
        /// created afterwards carry it.
        /// </summary>
        private bool CreateRemoteDirectory(string fileSpec, ref WebDriveFileInfo fileInfo)
        {
            bool result = false;
            using (ConnectorContext context = new ConnectorContext(ConnectorManager))
            {
                Connector connector = context.Connector;

                ConnectorUtils.FileInfoToConnectorInfo(fileSpec, fileInfo, ref connector.RemoteFileInfo);

                result = connector.DirectoryCreate();
                if (result)
                    fileInfo.ServerFileId = connector.RemoteFileInfo.ServerFileId;
            }
            return result;
        }


        /// <summary>
        /// Cancellation happens once. Later calls find disposedValue set and do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                cancelTokenSource.Cancel();
                disposedValue = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Maps a row to its on-disk file by database FileId. A directory with FileId 42 gives
        /// "Listing(42).db" under CacheListingsFolder, and a file gives "File(42).dat" under
        /// CacheFilesFolder. With async set, "-async" goes before the extension.
        /// </summary>
        public string GetCacheFileSpec(CacheInfo info, bool async = false)
        {
            string file;
            // filesytem cache files
            if (info.FileInfo.IsDirectory)
            {
                if (async)
                    file = $"Listing({info.FileId})-async.db";
                else
                    file = $"Listing({info.FileId}).db";
                return Utility.Combine(CacheListingsFolder, file);
            }
            else
            {
                if (async)
                    file = $"File({info.FileId})-async.dat";
                else
                    file = $"File({info.FileId}).dat";
                return Utility.Combine(CacheFilesFolder, file);
            }
        }

        /// <summary>
        /// Passes straight through to the pool, which fills in the text.
        /// </summary>
        public void GetOpenFileState(out string openFileState)
        {
            filePool.GetOpenFileState(out openFileState);
        }

        public List<CacheFile> GetOpenCacheFiles(bool includeFolders, bool includeFiles)
        {
            return filePool.GetOpenCacheFiles(includeFolders, includeFiles);
        }

        /// <summary>
        /// Blocks until the pool reports that nothing is open.
        /// </summary>
        public void WaitOnOpenFileHandles()
        {
            filePool.WaitUntilAllFilesClosed();
        }

        /// Called by a connector when it is about to list a folder.  We are being asked
        /// to add files to that listing that are not on the server.  For instance, temporary
        /// object we created locally but aren't uploaded as part of a save operation.
        public void OnAddFilesToListing(object sender, AddFilesToListingEventArgs e)
        {
            // Database rows whose parent id is the listed folder are merged into the new listing.
            // Unsynced files and local-only names are upserted, so they appear even though the
            // server does not list them. Other rows only update an existing entry.
            var options = new CacheDatabase.DatabaseEnumerationOptions(CacheDatabase.EnumerationType.ListFilesInFolder);
            options.ParentId = e.FolderId;

            Log.Info($"Adding cached files to folder listing parentId='{e.FolderId}'");
            CacheDatabaseEnumeration enumeration = CacheDatabase.OpenEnumeration(options);
            CacheInfo cacheInfo;
            while ((cacheInfo = enumeration.ReadItem()) != null)
            {
                FileAddMode mode = FileAddMode.Update;
                if (cacheInfo.SyncNeeded || IsFileNameLocalOnly(cacheInfo.FileInfo.FileName, cacheInfo.IsDirectory))
                    mode = FileAddMode.Upsert;
                // Stale rows are left out, so the server's listing decides what those items look
                // like.
                if (cacheInfo.IsStale)
                {
                    Log.Info("   ignoring stale cached file '" + cacheInfo.FileSpec + "' while refreshing directory listing");
                }
                else
                {
                    Log.Info($"   ... adding local file to listing {cacheInfo.FileInfo.FileName} Mode: {mode}");
                    // FileAddNoLock is used because the connector is already writing this listing.
                    // A false result in Update mode means the server no longer lists the item.
                    var result = e.Directory.FileAddNoLock(cacheInfo.FileInfo, e.StreamWriter.TableName, mode);
                    if (result == false)
                    {
                        Log.Info($"   Cached file '{cacheInfo.FileInfo.FileName}' id='{cacheInfo.FileId}' was not found in listing, it's orphaned remove from cache ");
                        // The orphaned row is flushed on a background task so the listing write is
                        // not held up. The task receives a clone to work on.
                        CacheInfo info = cacheInfo.Clone();
                        Task.Factory.StartNew(delegate (object info) { FlushFileByFileId((CacheInfo)info); }, info);

                    }
                }
            }

        }


        /////////////////////////////////////////
        /// monitor changes made on the server
        ////////////////////////////////////////
        private bool MonitorFileChangesOnServer()
        {
            // Resumes from the change state saved in the database. The interval is in seconds, and
            // SharePoint Online gets at least 120 of them.
            ChangeInfo = CacheDatabase.LoadFileChangeInfo();
            int interval = SiteParams.CacheParams.ServerChangeListPollIntervalSeconds;
            if (SiteParams.IsConnectorSharePointOnline && interval < 120)
                interval = 120;
            while (true)
            {
                // The wait comes before each poll. It returns true as soon as the main token is
                // cancelled, which ends the loop. With a 60-second interval, the first poll
                // therefore happens 60 seconds after start.
                if (cancelTokenSource.Token.WaitHandle.WaitOne(interval * 1000))
                    break;

                // for share point we go above the root folder and find drive names 
                // for each site so that we can find which drives changed rather than
                // saving down the entire share point hierarchy
                if (SiteParams.IsConnectorOneDriveBusiness || SiteParams.IsConnectorSharePointOnline)
                {
                    // Drive lists are found once and kept in ChangeInfo. While discovery fails,
                    // the value stays null and is retried on the next poll.
                    if (ChangeInfo.SharedWithMe == null && SiteParams.IsConnectorOneDriveBusiness)
                    {
                        if (GetDrivesFromFolder(out var sources, ChangeSourceType.ctSharedWithMe))
                            ChangeInfo.SharedWithMe = sources;
                    }
                    if (SiteParams.IsConnectorSharePointOnline)
                    {
                        if (ChangeInfo.SharePointDrives == null)
                        {
                            if (GetDrivesFromFolder(out var sources, ChangeSourceType.ctSharePointOnline))
                                ChangeInfo.SharePointDrives = sources;
                        }
                    }                    
                }

                CheckFileChangesOnServer();
                ChangeInfo.LastPollTime = Utility.GetCurrentTime();
                // Saved after every poll, so a restart picks up from the last successful position
                // instead of re-reading old changes.
                CacheDatabase.SaveFileChangeInfo(ChangeInfo);
            }

            Log.Info($"Exiting monitor file changes");
            return true;
        }


        /// <summary>
        /// Gets one batch of changes from the connector and marks each changed file stale, at most
        /// once per path. It collects the parent folders of changes that were not ignored, then
        /// marks each of those stale once, so their listings are refreshed.
        /// </summary>
        private void CheckFileChangesOnServer()
        {
            Log.Verbose("Checking for file changes on server");

            List<ConnectorChange> changes = null;
            ConnectorFileInfo info = null;
            bool success = false;
            bool flag = false;
            // Results are copied out while the connector is still alive, before the using block
            // disposes the context.
            using (ConnectorContext context = new ConnectorContext(ConnectorManager))
            {
                Connector connector = context.Connector;
                connector.ChangeInfo = ChangeInfo;
                if (connector.ListChanges())
                {
                    ChangeInfo = connector.ChangeInfo;
                    // ChangeInfo is replaced with the connector's updated copy only when listing
                    // succeeded. A failed poll keeps the previous position.
                    changes = new List<ConnectorChange>(connector.Changes);
                    info = connector.RemoteFileInfo.Clone();
                    flag = connector.ChangeListHasFileSpec;
                    success = true;
                }
            }

            if (success)
            {
                // Trace: changes to "\a\x.txt" and "\a\y.txt", with neither ignored, mark each
                // file stale once and add "\a" once. "\a" is then marked stale once in the second
                // loop.
                List<string> parentFolderEncountered = new List<string>();
                List<string> filesEncountered = new List<string>();

                foreach (ConnectorChange change in changes)
                {
                    bool ignoreFile = false;
                    // One info object is reused for every change. Only its time and length (and,
                    // with full paths, its spec) are overwritten for each change.
                    info.LastModifiedTime = change.TimeOfChange;
                    info.FileLength = change.FileLength;
                    string fileSpec;
                    string parentPath;
                    // This complete path of the file was supplied
                    if (flag)
                    {
                        // ChangeListHasFileSpec set: the connector gave full paths, so no database
                        // lookup is needed.
                        Log.Info($"File '{change.FileSpec}' was changed on the server, Time='{change.TimeOfChange}' Removed: {change.Removed}");
                        info.FileSpec = change.FileSpec;
                        fileSpec = change.FileSpec;
                        parentPath = Utility.GetParentDirectory(fileSpec);

                    }
                    // only the server file id, and parent server file id were supplied, so we have to find them in the database
                    else
                    {
                        // Only server ids were given. If the item itself was never cached, only
                        // its parent's path may be found, and the parent alone is refreshed.
                        Log.Info($"File changed on server File='{change.FileSpec}' Time='{change.TimeOfChange}' id='{change.Id}' parent='{change.ParentId}' removed: {change.Removed}");

                        // first see if the file id was in the cache database already, if so we have the full path
                        if (CacheDatabase.FileGetPathByServerId(change.Id, out fileSpec))
                        {
                            Log.Info($"found changed file in cache with path = '{fileSpec}'");
                            parentPath = Utility.GetParentDirectory(fileSpec);
                        }
                        // find the parent path so we can tell the FS the file changed
                        else if (CacheDatabase.FileGetPathByServerId(change.ParentId, out parentPath))
                        {
                            Log.Info($"Parent path from server id = '{parentPath}'");
                        }
                    }

                    // Removed items are not marked stale, since there is nothing left to fetch,
                    // but their parent still gets refreshed.
                    if (change.Removed == false && string.IsNullOrEmpty(fileSpec) == false && filesEncountered.Contains(fileSpec) == false)
                    {
                        MarkFileStaleByPath(fileSpec, info, out ignoreFile);
                        filesEncountered.Add(fileSpec);
                    }
                    // A parent is skipped when MarkFileStaleByPath decided the change was our own
                    // or was local. That avoids reloading listings for changes this client made.
                    if (string.IsNullOrEmpty(parentPath) == false && ignoreFile == false && parentFolderEncountered.Contains(parentPath) == false)
                    {
                        parentFolderEncountered.Add(parentPath);
                    }
                }

                if (parentFolderEncountered.Count > 0)
                {
                    Log.Verbose("Flushing parent folders encountered for changes");
                }
                // The list is reused to dedupe parents in the second pass. The parents' own ignore
                // flags are discarded.
                filesEncountered.Clear();
                foreach (string parent in parentFolderEncountered)
                {
                    if (filesEncountered.Contains(parent) == false)
                    {
                        MarkFileStaleByPath(parent, null, out var _);
                        filesEncountered.Add(parent);
                    }
                }

            }
        }

        /// <summary>
        /// Builds one ChangeSource per distinct drive seen among the children of a folder: the
        /// shared-with-me folder or the root. Polling can then ask each drive for its changes.
        /// Returns false if that folder has no cache row yet or if scanning throws.
        /// </summary>
        public bool GetDrivesFromFolder(out List<ChangeSource> sources, ChangeSourceType folderType)
        {
            bool result = false;
            CacheFile file = null;

            sources = null;

            string folderSpec;
            if (folderType == ChangeSourceType.ctSharedWithMe)
                folderSpec = $"{Path.DirectorySeparatorChar}{ Properties.Resources.SharedWithMe}";
            else
                folderSpec = Path.DirectorySeparatorChar.ToString();
            try
            {
                sources = new List<ChangeSource>();
                var serverId = new OneDriveServerId();

                Log.Info($"Getting drive list from folder '{folderSpec}' type: {folderType}");

                // special case if Sharepoint online with root folder entered by user
                if (folderType == ChangeSourceType.ctSharePointOnline && SiteParams.RootFolderEnable)
                {
                    // When the user configured a SharePoint root folder, its server id alone names
                    // the single drive and site to watch, and no listing is scanned.
                    serverId.ParseId(SiteParams.RootFolderServerId, true);
                    ChangeSource source = new ChangeSource();
                    source.DriveId = serverId.Drive;
                    source.SiteId = serverId.SubSiteId;
                    source.SiteName = serverId.SubSiteName;
                    source.Type = folderType;
                    sources.Add(source);
                    Log.Info($"Monitor changes on root folder SiteName='{source.SiteName}' DriveId='{source.DriveId}' SiteId='{source.SiteId}'");
                    return true;
                }

                // open the folder, if it exists, enumerate it for all the item names, that should be sufficient to get
                // drive names and site names
                if (FileOpen(folderSpec, out file, CacheManager.OpenOptions.OpenOnlyIfCacheFileExists).Success == false)
                {
                    // Opening with OpenOnlyIfCacheFileExists means discovery waits until the
                    // folder has been browsed and cached. The monitor retries while its result
                    // stays null.
                    return false;
                }
                if (file.GetDirectory().EnumerationOpen("*", out var itemEnumerator))
                {
                    WebDriveFileInfo info;
                    while ((info = itemEnumerator.ReadItem()) != null)
                    {
                        serverId.ParseId(info.ServerFileId, info.IsDirectory);
                        Log.Info($"GetDrivesFromFolder looking at {info.FileName} id={info.ServerFileId} SiteName='{serverId.SubSiteName}'");
                        // Items on the same drive collapse into one source, so ten folders on one
                        // drive produce a single entry.
                        ChangeSource match = sources.Find((ChangeSource x) => { return x.DriveId == serverId.Drive; });
                        if (match == null)
                        {
                            Log.Info($"** adding drive '{serverId.Drive}' site-id: '{serverId.SubSiteId}' site-name: '{serverId.SubSiteName}'");
                            match = new ChangeSource();
                            match.DriveId = serverId.Drive;
                            match.SiteId = serverId.SubSiteId;
                            match.SiteName = serverId.SubSiteName;
                            match.Type = folderType;
                            sources.Add(match);
                        }
                    }
                    itemEnumerator.Dispose();
                }

                // Success here covers a folder with no items, in which case an empty list is
                // returned.
                result = true;
            }
            catch (Exception ex)
            {
                Log.Error($"Error scanning folders for drive id's type={folderType}", ex);
            }
            finally
            {
                if (file != null)
                    FileClose(file);
            }
            return result;
        }

        ObjectCache<CheckInEventArgs> checkInCache;
        /// <summary>
        /// Records the checkout in the database. CheckInFiles finds entries still there on a later
        /// run and checks them in.
        /// </summary>
        public void OnCheckOut(CheckInEventArgs args)
        {
            Log.Info($"Adding '{args.FileSpec}' to check out database");
            CacheDatabase.CheckedOutAdd(args.FileSpec, ref args);
        }

        /// <summary>
        /// For Graph connectors, a copy of the args is kept in checkInCache so our own check-in can
        /// be recognized when it comes back as a server change. Every check-in also removes the
        /// database checkout row.
        /// </summary>
        public void OnCheckIn(CheckInEventArgs args)
        {
            Log.Info($"Adding '{args.FileSpec}' to check in cache, removing from checked out database");
            if (SiteParams.IsConnectorGraph)
            {
                // Add, then Remove with its second argument true, on the same key. The in-code
                // note below describes this as removing the entry later.
                checkInCache.Add(args.FileSpec, args.Clone());
                // remove from checkin cache later unless item is recached or purged for space
                checkInCache.Remove(args.FileSpec, true);
            }
            CacheDatabase.CheckedOutRemove(args.FileSpec, ref args);
        }
        /// <summary>
        /// Only logs. Returning true lets the object cache drop the entry.
        /// </summary>
        public bool OnCheckInRemoved(CheckInEventArgs e)
        {
            Log.Info($"Removing from check in cache '{e.FileSpec}' Time of Checkin: {e.TimeOfCheckIn.ToLocalTime()}");
            return true;
        }

        /// <summary>
        /// Looks up checkInCache by path. On a hit, checkInTime is set and true is returned;
        /// otherwise checkInTime is left as passed.
        /// </summary>
        public bool GetCheckInTime(string fileSpec, ref DateTime checkInTime)
        {
            CheckInEventArgs args;
            bool result = false;
            if (checkInCache.Lookup(fileSpec, out args, false))
            {
                result = true;
                checkInTime = args.TimeOfCheckIn;
            }
            return result;
        }

        /// <summary>
        /// Checks in every file still recorded as checked out. Each uses a fresh connector set up
        /// from the saved path, server id and lock token. The database row is removed afterwards,
        /// whatever FileCheckIn returns.
        /// </summary>
        public void CheckInFiles()
        {
            Log.Info("Checking in files that were left checked out");
            if (CacheDatabase.CheckedOutListFiles(out var files))
            {
                // One CacheInfo is reused across items. The fields set below are overwritten for
                // each item.
                CacheInfo info = new CacheInfo();
                foreach (var item in files)
                {
                    Log.Info($"Locked File: '{item.FileSpec}'");
                    using (ConnectorContext context = new ConnectorContext(ConnectorManager))
                    {
                        var connector = context.Connector;

                        info.FileSpec = item.FileSpec;
                        info.FileInfo.ServerFileId = item.ServerFileId;
                        info.CheckoutInfo.Token = item.LockToken;
                        info.FileInfo.FileAttributes = FileAttributes.Archive;

                        info.SetupConnector(connector);

                        connector.FileCheckIn();
                    }
                    CheckInEventArgs args = item.Clone();
                    CacheDatabase.CheckedOutRemove(item.FileSpec, ref args);
                }
            }
            Log.Info("Done checking in any files left checked out");

        }

        /// <summary>
        /// Renames through the open source file, then re-keys the pool entry to the new spec, so
        /// later opens by path find the same object. The source handle is closed in finally on
        /// every path out.
        /// </summary>
        public WDResult FileRename(string fromFile, string toFile, bool replaceExisting)
        {
            CacheFile file = null;

            Log.Verbose($"=> FileRename '{fromFile}' to '{toFile}'");
            try
            {
                Log.Info($"Renaming '{fromFile}' to '{toFile}'");
                var wdResult = FileOpen(fromFile, out file); 
                if (wdResult.Success == false)
                    return wdResult;

                if (!IsModifyAllowed(fromFile, file.IsDirectory))
                {
                    return wdResult = WDResult.Fail(WDErrorCode.AccessDenied, "Rename for file '" + fromFile + "' not allowed, drive is set to read-only");
                }

                // Captured before the rename, because file.CacheInfo.FileSpec holds the new path
                // afterwards and the pool is still keyed by the old one.
                var origFileSpec = file.CacheInfo.FileSpec;

                // Must run before Rename, so a server id recovered for the target is already on
                // the file while the rename runs.
                PreRenameFilter(file, toFile);

                wdResult = file.Rename(toFile, replaceExisting);
                if (wdResult.Success == false)
                {
                    Log.Info("Rename failed, error=" + wdResult.GetResultString());
                    return wdResult;
                }

                PostRenameFilter(file.CacheInfo, origFileSpec, toFile);

                // Re-keying under myLock stops an open by either path from slipping in between.
                lock(myLock)
                {
                    filePool.Rename(origFileSpec, file.CacheInfo.FileSpec);
                }

                return wdResult;
            }
            finally
            {
                if (file != null)
                    FileClose(file);
                Log.Verbose($"<= FileRename '{fromFile}' to '{toFile}'");
            }
        }

        // special logic is needed if we are working with a local only file during a rename
        private void PreRenameFilter(CacheFile cacheFile, string toFileSpec)
        {
            // Applies only to connectors that address items by file id. If a local-only file is
            // renamed to a normal name that has a remembered server id, that id is attached, but
            // only when the file has none of its own.
            if (!SiteParams.ConnectorUsesFileId)
                return;
            bool newTargetIsLocalOnly = IsFileNameLocalOnly(toFileSpec, cacheFile.IsDirectory);

            string serverId;
            // TryRemove also consumes the entry, so each remembered id is used at most once.
            if (cacheFile.IsLocalOnly && !newTargetIsLocalOnly && dictFileToServerId.TryRemove(toFileSpec, out serverId))
            {
                Log.Info($"Found server id in cache for '{toFileSpec}' id: '{serverId}' existing id: '{cacheFile.CacheInfo.FileInfo.ServerFileId}'");
                if (string.IsNullOrEmpty(cacheFile.CacheInfo.FileInfo.ServerFileId))
                {
                    cacheFile.CacheInfo.FileInfo.ServerFileId = serverId;
                }
            }
        }

        /// <summary>
        /// Applies only to connectors that use file ids. If a file Utility.IsOfficeFile accepts is
        /// renamed from its name to a local-only one, its server id is remembered under the old
        /// path. Example: "\a\report.docx" renamed to "\a\~report.tmp" stores the id under
        /// "\a\report.docx", and a later rename back reuses it.
        /// </summary>
        private void PostRenameFilter(CacheInfo cacheInfo, string fromFileSpec, string toFileSpec)
        {
            if (!SiteParams.ConnectorUsesFileId)
                return;
            if (IsFileNameLocalOnly(toFileSpec, cacheInfo.IsDirectory) && Utility.IsOfficeFile(fromFileSpec))
            {
                string serverId = cacheInfo.FileInfo.ServerFileId;
                dictFileToServerId.AddOrUpdate(fromFileSpec, serverId, (k, v) => serverId);
                Log.Info($"Added server file id to cache for '{fromFileSpec}' id: '{serverId}'");
            }

        }

        /// <summary>
        /// Runs the flush on a thread-pool task and returns at once. Exceptions from the task are
        /// not observed here.
        /// </summary>
        public void FlushFilesAsync(bool flushFiles, bool flushFolders)
        {
            Task.Run(() =>
            {
                FlushFiles(flushFiles, flushFolders);
            });
        }

        // FlushFiles -- called when we want to reduce the on-disk footprint of the drive by flushing "stuff" out
        public void FlushFiles(bool flushFiles, bool flushFolders)
        {
            // Files are flushed before folders when both are requested.
            if (flushFiles == false && flushFolders == false)
                return;
            if (flushFiles)
                FlushFileType(true);
            if (flushFolders)
                FlushFileType(false);
        }

        public void FlushFileType(bool flushFiles)
        {
            // Null options open an enumeration over every row. The loop below picks files or
            // directories by comparing IsFile with flushFiles.
            CacheDatabase.DatabaseEnumerationOptions options = null;
            CacheDatabaseEnumeration enumeration = CacheDatabase.OpenEnumeration(options);

            string fileType = flushFiles ? "files" : "directories";
            Log.Info($"Flushing {fileType} from cache");
            CacheInfo cacheInfo;
            while ((cacheInfo = enumeration.ReadItem()) != null)
            {
                if (IsCancelled)
                {
                    Log.Info("Aborting flush cache files due to cancellation");
                    return;
                }

                if (cacheInfo.FileInfo.IsFile == flushFiles)
                    FlushFileByFileId(cacheInfo);
            }
        }

        /// <summary>
        /// Rows that still need syncing or that belong to offline items are kept. The offline test
        /// first checks the row's own flag, then falls back to resolving the row's path and
        /// checking the offline list.
        /// </summary>
        public bool CanBeFlushed(CacheInfo cacheInfo)
        {
            if (cacheInfo.SyncNeeded)
            {
                Log.Info("Ignoring flush for file '" + cacheInfo.FileInfo.FileName + "' synchronization needed");
                return false;
            }
            // rows read from the database carry no offline flag, so their path is looked up
            if (cacheInfo.IsAnyTypeOffline || CacheDatabase.FileGetPathByFileId(cacheInfo.FileId, out var fileSpec) && IsFileOffline(fileSpec, out _, out _))
            {
                Log.Info("Ignore cache flush on offline file '" + cacheInfo.FileInfo.FileName + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// If the file is open, it is only flagged to be removed when closed. Otherwise its row and
        /// disk files are removed now. The first check uses the row's info; the second uses the
        /// live object's info, which may show edits the row lacks.
        /// </summary>
        public void FlushFileByFileId(CacheInfo cacheInfo)
        {
            lock(myLock)
            {
                if (!CanBeFlushed(cacheInfo))
                    return;

                // Only the pool is searched, so this is true only when some caller currently has
                // the file open.
                if (FileOpenByFileId(cacheInfo.FileId, out CacheFile file))
                {
                    if (CanBeFlushed(file.CacheInfo))
                    {
                        Log.Info($"File in use '{cacheInfo.FileInfo.FileName}' marking for removal from cache when closed");
                        file.FlushFromCacheOnClose = true;
                    }
                    else
                    {
                        Log.Info($"File is modified '{file.CacheInfo.FileSpec}' unable to flush from cache");
                    }
                    // Closes the handle this lookup opened. Other callers' handles are unaffected,
                    // and the flagged removal waits for the last of them.
                    FileClose(file);
                    return;
                }

                FlushClosedFile(cacheInfo);
            }
        }

        /// <summary>
        /// Rechecks CanBeFlushed because callers such as OnAddFilesToListing call this path without
        /// the earlier check.
        /// </summary>
        public void FlushClosedFile(CacheInfo cacheInfo)
        {
            lock (myLock)
            {
                if (!CanBeFlushed(cacheInfo))
                    return;

                Log.Info($"Removing file '{cacheInfo.FileInfo.FileName}' Length: {Utility.FormatBytes(cacheInfo.FileInfo.FileLength)} from cache, last used={cacheInfo.LastUsedTime.ToLocalTime()}");

                // delete the database entry first so we won't know about the file, then delete it from disk
                var removedFromDatabase = CacheDatabase.FileDelete(cacheInfo);

                var file = GetCacheFileSpec(cacheInfo);
                // The size removed from the byte totals is the actual disk length, not the row's
                // length.
                Utility.GetFileLength(file, out var filelenth);

                // The same length is used for open and close, so UpdateCacheForModifiedFile adds 0
                // and only the removal itself is subtracted.
                FileInfoEventArgs args = new FileInfoEventArgs();
                args.FileName = cacheInfo.FileInfo.FileName;
                args.FileId = cacheInfo.FileId;
                args.FileLengthWhenOpened = filelenth;
                args.FileLengthWhenClosed = filelenth;
                args.IsFile = cacheInfo.IsFile;
                args.RemovedFromDatabase = removedFromDatabase;
                OnFileRemovedFromCacheHandler(this, args);

                // pooled SQLite connections still hold a listing database; close them before it goes
                if (cacheInfo.IsDirectory)
                    Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                // Both the normal and the "-async" variant of the cache file are deleted.
                Utility.FileDelete(file);
                Utility.FileDelete(GetCacheFileSpec(cacheInfo, true));
                Log.Info($"Remove complete for '{cacheInfo.FileInfo.FileName}' Id='{cacheInfo.FileId}' Length: '{filelenth}' Removed from db {removedFromDatabase}");
            }
        }

        /// <summary>
        /// Subtracts a removed item from cacheContents. Example: a 2,000-byte file lowers the file
        /// count by 1, file bytes by 2,000 and total bytes by 2,000.
        /// </summary>
        public void OnFileRemovedFromCacheHandler(object sender, FileInfoEventArgs e)
        {
            long sizeChange = -e.FileLengthWhenClosed;

            UpdateCacheForModifiedFile(e);
            if (e.IsFile)
            {
                cacheContents.ModifyFileCount(-1);
                cacheContents.ModifyTotalFileBytes(sizeChange);
            }
            else
            {
                // A directory's count drops only if its database row was actually deleted. Its
                // bytes are subtracted either way, since the listing file is deleted regardless.
                if (e.RemovedFromDatabase)
                    cacheContents.ModifyDirectoryCount(-1);
                cacheContents.ModifyTotalDirectoryBytes(sizeChange);
            }
            cacheContents.ModifyTotalCacheBytes(sizeChange);
            Log.Info($"File {e.FileName} Id='{e.FileId}' was removed from the cache, files: {Utility.FormatWithCommas(cacheContents.FileCount)} directory: {Utility.FormatWithCommas(cacheContents.DirectoryCount)} size: {Utility.FormatBytes(cacheContents.TotalCacheBytes)}");
        }

        /// <summary>
        /// Adjusts counts only. Bytes are added later, when the file is closed and the update
        /// handler sees the length grow. The log line shows the counts from before this change.
        /// </summary>
        public void OnFileAddedToCacheHandler(object sender, FileInfoEventArgs e)
        {
            Log.Info($"File {e.FileName} Id='{e.FileId}' was added to the cache, files: {Utility.FormatWithCommas(cacheContents.FileCount)} directory: {Utility.FormatWithCommas(cacheContents.DirectoryCount)}");
            if (e.IsFile)
                cacheContents.ModifyFileCount(1);
            else
                cacheContents.ModifyDirectoryCount(1);
        }

        /// <summary>
        /// Applies the difference between the close and open lengths to the totals. Opened at 1,000
        /// bytes and closed at 1,500 adds 500 to the total and to the file or directory bytes.
        /// </summary>
        private bool UpdateCacheForModifiedFile(FileInfoEventArgs e)
        {
            long sizeChange = e.FileLengthWhenClosed - e.FileLengthWhenOpened;

            bool fileHasChanged = (sizeChange != 0);
            cacheContents.ModifyTotalCacheBytes(sizeChange);
            if (e.IsFile)
                cacheContents.ModifyTotalFileBytes(sizeChange);
            else
                cacheContents.ModifyTotalDirectoryBytes(sizeChange);
            if (fileHasChanged)
                Log.Debug($"File {e.FileName} has changed size in cache, size at open: {Utility.FormatBytes(e.FileLengthWhenOpened)} at close: {Utility.FormatBytes(e.FileLengthWhenClosed)} change: {sizeChange}");

            return fileHasChanged;
        }

        /// <summary>
        /// Skips the limit check while a flush is pending for this item, since removing it will
        /// lower the totals anyway.
        /// </summary>
        public void OnFileUpdatedInCacheHandler(object sender, FileInfoEventArgs e)
        {
            UpdateCacheForModifiedFile(e);
            if (!e.FlushPending)
                CheckCacheLimits();
        }

        /// <summary>
        /// The purge runs on a background task and at most one runs at a time (see
        /// PurgeCacheByLimits).
        /// </summary>
        public void CheckCacheLimits()
        {
            PurgeCacheByLimits(true);
        }

        /// <summary>
        /// FileName here carries the full spec, whereas FlushClosedFile puts only the file name in
        /// its args. FileLengthWhenOpened comes from the info's record of the length at open.
        /// </summary>
        public FileInfoEventArgs GetFileInfoEventArgs(CacheInfo cacheInfo, bool flushPending = false)
        {
            FileInfoEventArgs args = new FileInfoEventArgs();
            args.FileName = cacheInfo.FileSpec;
            args.FileId = cacheInfo.FileId;
            args.FileLengthWhenOpened = cacheInfo.FileLengthWhenOpened;
            args.FileLengthWhenClosed = cacheInfo.FileInfo.FileLength;
            args.IsFile = cacheInfo.IsFile;
            args.FlushPending = flushPending;
            return args;
        }

        /// <summary>
        /// Invoked with the full spec, for rows that FileOpenByParentId created.
        /// </summary>
        private void NotifyFileAddedToCache(CacheInfo cacheInfo)
        {
            if (OnFileAddedToCache != null)
                OnFileAddedToCache(this, GetFileInfoEventArgs(cacheInfo));

        }

        /// <summary>
        /// Totals come from database row lengths, not disk sizes, and files and directories are
        /// counted apart. If cancelled mid-scan, the partial counts are returned as they stand.
        /// Errors are logged and the counts so far are kept.
        /// </summary>
        public CacheContents GetStateOfCache()
        {
            CacheContents contents = new CacheContents();

            Log.Info("Scanning cache files to determine state of cache");
            try
            {
                CacheDatabase.DatabaseEnumerationOptions options = new CacheDatabase.DatabaseEnumerationOptions(CacheDatabase.EnumerationType.ListByLRU);
                CacheDatabaseEnumeration enumeration = CacheDatabase.OpenEnumeration(options);
                CacheInfo info;
                while ((info = enumeration.ReadItem()) != null)
                {
                    if (IsCancelled)
                    {
                        Log.Info("Aborting scan cache files due to cancellation");
                        return contents;
                    }

                    long length = info.FileInfo.FileLength;

                    if (info.FileInfo.IsFile)
                    {
                        contents.FileCount++;
                        contents.TotalFileBytes += length;
                    }
                    else
                    {
                        contents.DirectoryCount++;
                        contents.TotalDirectoryBytes += length;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error scanning cache contents", ex);
            }

            // Files and directories are never counted together, so the overall total is their sum.
            contents.TotalCacheBytes = contents.TotalFileBytes + contents.TotalDirectoryBytes;
            LogCacheState(contents, false);

            return contents;
        }

        /// <summary>
        /// debugLog picks Debug level for the frequent limit checks and Info for one-off reports.
        /// </summary>
        public void LogCacheState(CacheContents cacheContents, bool debugLog = false)
        {
            string message = $"Cache contains {Utility.FormatWithCommas(cacheContents.FileCount)} files {Utility.FormatBytes(cacheContents.TotalFileBytes)}, {Utility.FormatWithCommas(cacheContents.DirectoryCount)} directories {Utility.FormatBytes(cacheContents.TotalDirectoryBytes)}, total size: {Utility.FormatBytes(cacheContents.TotalCacheBytes)}";
            if (debugLog)
                Log.Debug(message);
            else
                Log.Info(message);

        }

        /// <summary>
        /// Gives the number of items to remove when a count limit is on and exceeded, plus 5% of
        /// the limit as headroom. With MaxFileCount 1,000 and 1,100 cached: 100 + 50 = 150. At or
        /// under the limit, or with the limit off, it returns 0.
        /// </summary>
        private int GetFileCountToPurge(CacheFileParams fileParams, int filesCurrentlyInCache)
        {
            int purge = 0;
            if (fileParams.EnableMaxFileCount && filesCurrentlyInCache > fileParams.MaxFileCount)
            {
                purge = filesCurrentlyInCache - fileParams.MaxFileCount;
            }
            // remove some extra files above the threshold to be sure
            if (purge < 0)
                purge = 0;
            if (purge > 0)
            {
                purge += (int)(fileParams.MaxFileCount * .05); // purge some extra
            }
            return purge;
        }
        /// <summary>
        /// Works out file, directory and byte overshoot. Bytes get the same 5% headroom: a
        /// 1,000,000-byte limit with 1,200,000 cached gives 200,000 + 50,000 = 250,000 bytes to
        /// remove. Returns true if any of the three is above zero.
        /// </summary>
        public bool IsPurgeRequired(out int filesToPurge, out int directoriesToPurge, out long  bytesToPurge)
        {
            filesToPurge = directoriesToPurge = 0;
            bytesToPurge = 0;
            filesToPurge = GetFileCountToPurge(SiteParams.CacheParams.File, cacheContents.FileCount);
            directoriesToPurge = GetFileCountToPurge(SiteParams.CacheParams.Directory, cacheContents.DirectoryCount);

            var cacheLimit = SiteParams.CacheParams.GetCacheLimitInBytes();
            if (SiteParams.CacheParams.EnableCacheSizeLimit && cacheContents.TotalCacheBytes > cacheLimit)
            {
                bytesToPurge = cacheContents.TotalCacheBytes - cacheLimit;
                bytesToPurge += (long)(cacheLimit * .05);
            }

            bool result = filesToPurge > 0 || directoriesToPurge > 0 || bytesToPurge > 0;

            LogCacheState(cacheContents, true);

            return result;
        }

        public bool IsPurgeRequired()
        {
            return IsPurgeRequired(out var _, out var _, out var _);
        }

        /// <summary>
        /// The synchronous path runs the purge on the calling thread. The async path starts one
        /// only if none is in progress, and the flag is checked and set together under myLock so
        /// two callers cannot both start a purge.
        /// </summary>
        public void PurgeCacheByLimits(bool async = false)
        {
            int filesToPurge = 0;
            int directoriesToPurge = 0;
            long bytesToPurge = 0;

            if (IsPurgeRequired(out filesToPurge, out directoriesToPurge, out bytesToPurge) == false)
                return;

            if (async)
            {
                bool shouldPurge = false;

                lock (myLock)
                {
                    if (_purgeInProgress == false)
                    {
                        _purgeInProgress = true;
                        shouldPurge = true;
                    }
                }

                if (shouldPurge)
                {
                    Task.Factory.StartNew(delegate { PurgeCache(filesToPurge, directoriesToPurge, bytesToPurge); }, CancellationToken.None,
                                        TaskCreationOptions.LongRunning,
                                        TaskScheduler.Default);
                }
            }
            else
            {
                // This path does not set _purgeInProgress. PurgeCache's finally still clears it.
                PurgeCache(filesToPurge, directoriesToPurge, bytesToPurge);
            }
        }

        /// <summary>
        /// Walks rows from least to most recently used, flushing items until all three targets
        /// reach zero. Counters drop whenever a flush is attempted, even if FlushFileByFileId keeps
        /// the item because it is open, unsynced or offline.
        /// </summary>
        public void PurgeCache(int filesToPurge, int directoriesToPurge, long bytesToPurge)
        {
            bool stopPurge = false;

            try
            {
                Log.Info($"We will purge {Utility.FormatWithCommas(filesToPurge)} files, " +
                                 $"{Utility.FormatWithCommas(directoriesToPurge)} listings" +
                                 $", and {Utility.FormatBytes(bytesToPurge)} of data");

                // open enumeration of files in the cache ordered least recently accessed ...
                CacheDatabase.DatabaseEnumerationOptions options = new CacheDatabase.DatabaseEnumerationOptions(CacheDatabase.EnumerationType.ListByLRU);

                CacheDatabaseEnumeration enumeration = CacheDatabase.OpenEnumeration(options);
                CacheInfo info;

                // The LRU enumeration means the oldest items go first. For example, with 250,000
                // bytes to purge, rows of 100,000, 100,000 and 80,000 bytes empty the target on
                // the third row.
                while ((info = enumeration.ReadItem()) != null && !stopPurge)
                {
                    bool flushFile = false;
                    long length = info.FileInfo.FileLength;

                    if (IsCancelled)
                    {
                        Log.Info("Aborting purge cache files due to cancellation");
                        return;
                    }

                    if (info.IsFile)
                    {
                        // When file caching is disabled, every file row is flushed regardless of
                        // the counters.
                        if (filesToPurge > 0 || !SiteParams.CacheParams.File.Enable)
                        {
                            flushFile = true;
                            // The jump skips the directory branch. For files, only the byte test
                            // below can still change the decision.
                            goto FlushFile;
                        }
                    }
                    else if (info.IsDirectory)
                    {
                        if (directoriesToPurge > 0 || !SiteParams.CacheParams.Directory.Enable)
                        {
                            flushFile = true;
                        }
                    }
                FlushFile:
                    if (bytesToPurge > 0)
                        flushFile = true;
                    if (flushFile)
                    {
                        // With a byte target, any row is flushed, including items that no count
                        // limit requires.
                        FlushFileByFileId(info);
                        if (info.IsFile && filesToPurge > 0)
                            filesToPurge--;
                        if (info.IsDirectory && directoriesToPurge > 0)
                            directoriesToPurge--;
                        if (bytesToPurge > 0)
                        {
                            // The row's recorded length is subtracted, clamped at 0 so the stop
                            // test below can be met.
                            bytesToPurge -= length;
                            if (bytesToPurge < 0)
                                bytesToPurge = 0;
                        }

                        // if counters are both zero, we are done purging the cache
                        if (filesToPurge == 0 && directoriesToPurge == 0 && bytesToPurge == 0)
                        {
                            stopPurge = true;
                        }
                    }
                }


                Log.Info("Cache purge commplete");
                LogCacheState(cacheContents, false);
            }
            finally
            {
                // Cleared even on cancellation or an exception, so a later limit check can start a
                // new purge.
                lock (myLock)
                {
                    _purgeInProgress = false;
                }
            }
        }

        bool _purgeInProgress = false;
        /// <summary>
        /// The offline list keyed by path, loaded from the database. IsFileOffline and CanBeFlushed
        /// read it, and the offline sync walks it.
        /// </summary>
        private ConcurrentDictionary<string, OfflineFileInfo> dictOfflineFiles;

        /////////////////////////////////////////
        /// offline related functions
        /////////////////////////////////////////
        /// <summary>
        /// load offline files into memory from database, called at startup
        /// </summary>
        public void OfflineFilesLoad()
        {
            // Replaces the whole dictionary under offlineLock, so readers see either the old list
            // or the new one.
            Log.Info("Loading offline files from db");
            lock (offlineLock)
            {
                dictOfflineFiles = CacheDatabase.OfflineFilesLoad();
                Log.Info($"Loaded {dictOfflineFiles.Count} offline files from database");
            }
        }

        /// <summary>
        /// Cancels the current task under the lock but waits outside it, because the task itself
        /// takes offlineLock in OfflineFilesLoad. Waiting inside would deadlock. The field and
        /// token are reset only if no newer task has replaced this one in the meantime.
        /// </summary>
        private void StopOfflineSync()
        {
            Task task;
            lock(offlineLock)
            {
                task = _taskOfflineSync;
                if (task != null)
                {
                    Log.Info($"Stopping offline sync task ...");
                    _tokenOfflineSync.Cancel();
                }
            }
            if (task != null)
            {
                // Wait throws if the task ended with an exception.
                task.Wait();
                lock(offlineLock)
                {
                    if (_taskOfflineSync == task)
                    {
                        _taskOfflineSync = null;
                        _tokenOfflineSync = new CancellationTokenSource();
                    }
                }
                Log.Info($"Offline sync task complete");
            }
        }
        // starts task asynchronously to load the files marked for offline access 
        // this function may be called if an update is made to the offline file list so it stops
        // an existing task and then starts a new one so the new files/directories get cached
        public void OfflineFilesInitialize(bool delayStart = true)
        {
            // Waits (15 seconds by default), stops any running sync, then starts a new one that
            // reloads the list and downloads everything in it. A cancellation during the delay
            // ends this outer task before anything is stopped or started.
            Task.Run(async () =>
            {
                if (delayStart)
                    await Task.Delay(15000, _tokenOfflineSync.Token);
                // StopOfflineSync waits for the old task outside offlineLock, because that task
                // takes offlineLock itself.
                StopOfflineSync();
                // Stored under the lock so StopOfflineSync sees the task and token as one pair.
                lock (offlineLock)
                {
                    _taskOfflineSync = Task.Run(() =>
                    {
                        OfflineFilesLoad();
                        CacheAllOfflineFiles();
                        Log.Info("Exiting offline sync task");
                    });
                }
            });
        }
        /// <summary>
        /// Checks the offline token before each entry, so a stop request takes effect between
        /// items.
        /// </summary>
        public void CacheAllOfflineFiles()
        {
            Log.Info("Caching all files marked for Offline access");
            foreach (var pair in dictOfflineFiles)
            {
                OfflineFileInfo info = pair.Value;
                if (_tokenOfflineSync.IsCancellationRequested)
                    return;
                DownloadOfflineFile(info.FileSpec, info.IncludeSubdirectories);
            }

        }

        /// <summary>
        /// Opens with None, so items not yet cached get rows. A directory's listing is read and
        /// each file child is downloaded. Subfolders are followed only when includeSubdirectories
        /// is set. The parent stays open while its children are handled, and the finally block
        /// closes it.
        /// </summary>
        public void DownloadOfflineFile(string fileSpec, bool includeSubdirectories)
        {
            CacheFile file = null;
            try
            {
                Log.Info($"Checking offline file '{fileSpec}'");
                if (FileOpen(fileSpec, out file, CacheManager.OpenOptions.None).Success)
                {
                    if (file.IsDirectory)
                    {
                        if (file.GetDirectory().EnumerationOpen("*", out var enumerator))
                        {
                            while (enumerator.ReadItem() is WebDriveFileInfo info)
                            {
                                if (_tokenOfflineSync.IsCancellationRequested)
                                    return;
                                var childSpec = Utility.Combine(fileSpec, info.FileName);
                                // With includeSubdirectories false, only the files directly inside
                                // the folder are fetched.
                                if ((info.IsFile || (info.IsDirectory && includeSubdirectories)))
                                {
                                    DownloadOfflineFile(childSpec, includeSubdirectories);
                                }
                            }
                            enumerator.Dispose();
                        }
                    }
                    else
                    {
                        file.Download();
                    }
                }
            }
            finally
            {
                if (file != null)
                    FileClose(file);
            }
        }

        /// <summary>
        /// Checks an exact key match first, then a scan that ignores case, then whether the path
        /// lies under an offline directory. Example: with "\Docs" marked offline as a directory,
        /// "\Docs\a.txt" gives isOfflineChild true and isOffline false. Returns false with both
        /// flags cleared while the list is not yet loaded.
        /// </summary>
        public bool IsFileOffline(string fileSpec, out bool isOffline, out bool isOfflineChild)
        {
            isOffline = isOfflineChild = false;

            if (dictOfflineFiles == null)
                return false;

            if (dictOfflineFiles.TryGetValue(fileSpec, out var offlineFileInfo))
            {
                isOffline = true;
                return true;
            }

            foreach (var item in dictOfflineFiles)
            {
                offlineFileInfo = item.Value;
                // The scan stops at the first entry that matches in either way, so at most one
                // flag is set.
                if (offlineFileInfo.FileSpec.Equals(fileSpec, StringComparison.InvariantCultureIgnoreCase))
                {
                    isOffline = true;
                    break;
                }
                else if (offlineFileInfo.IsDirectory && Utility.FileInPath(fileSpec, offlineFileInfo.FileSpec))
                {
                    isOfflineChild = true;
                    break;
                }
            }
            return isOffline || isOfflineChild;
        }

        public void QueueFileForUpdate(string fileSpec)
        {
            cacheFileValidator.QueueFileForUpdate(fileSpec);
        }

        /// <summary>
        /// Called by the validator for a queued path. Uncached paths report unchanged. When
        /// directory listings are used for validation, this method reports unchanged and does not
        /// call CheckForStaleFileFromAsync.
        /// </summary>
        public bool OnFileValidate(string fileSpec)
        {
            CacheFile file;
            bool changed = false;
            if (FileOpen(fileSpec, out file, CacheManager.OpenOptions.OpenOnlyIfCacheFileExists).Success)
            {
                if (!SiteParams.CacheParams.UseDirectoryListToValidate && file.CheckForStaleFileFromAsync())
                    changed = true;
                FileClose(file);
            }
            return changed;
        }
        /// <summary>
        /// Called by the validator to refresh a cached item. If DownloadUpdate reports a change,
        /// listeners are notified with the item's own path after it is closed.
        /// </summary>
        public void OnFileUpdate(string fileSpec)
        {
            CacheFile file = null;
            try
            {
                if (FileOpen(fileSpec, out file, CacheManager.OpenOptions.OpenOnlyIfCacheFileExists).Success)
                {
                    bool changed = false;
                    if (file.DownloadUpdate())
                    {
                        changed = true;
                    }
                    // Closed here and set to null, so the finally block does not close it a second
                    // time.
                    FileClose(file);
                    file = null;
                    if (changed && OnNotifyChangeDirectory != null)
                    {
                        OnNotifyChangeDirectory(fileSpec);
                    }
                }
            }
            finally
            {
                if (file != null)
                    FileClose(file);
            }
        }

        /// <summary>
        /// Only queues the path. The validator later calls OnFileValidate on its own schedule.
        /// </summary>
        public void OnFileValidateHandler(object sender, ValidateEventArgs e)
        {
            cacheFileValidator.QueueFileForValidation(e.FileSpec);
        }

        /// <summary>
        /// Queues a background refresh, which later arrives at OnFileUpdate.
        /// </summary>
        public void OnFileUpdateInBackground(object sender, FileUpdateEventArgs e)
        {
            cacheFileValidator.QueueFileForUpdate(e.FileSpec);

        }


        /// <summary>
        /// Bit flags, combined with |. CreatingFile | FileIsADirectory = 12 asks the dir walk to
        /// create a folder.
        /// </summary>
        [Flags]
        public enum OpenOptions 
        { 
            None = 0, 
            /// <summary>
            /// Refuses to create a database row. The open succeeds only if the item is already in
            /// the pool or the database.
            /// </summary>
            OpenOnlyIfCacheFileExists = 1, 
            /// <summary>
            /// Stronger still: only an object already in the pool can be returned, and the database
            /// is not searched.
            /// </summary>
            OpenOnlyIfAlreadyInMemory = 2, 
            CreatingFile = 4, 
            FileIsADirectory = 8 
        }
        #region IDisposable
        private bool disposedValue = false;
        #endregion
    }

}
