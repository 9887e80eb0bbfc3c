/*
 * Mounts one remote site as a local drive or mount point, answers control commands over a pipe,
 * and takes the mount down again. Mount builds the pieces in order: a VolumeStatus database row, a
 * ConnectorManager whose transfer and error events feed that row, a CacheManager on top of it, an
 * optional FileAutoCheckout wired to both, and a FileSystemWinfsp held by a GCHandle. Once the
 * volume is mounted, ProcessCommand handles pipe requests to dismount, flush the cache, manage
 * offline files or report file info. UnMount sets a static shutdown event that releases
 * WaitForUnMount, and CleanupMount then deletes the status rows. The expected order is Mount,
 * WaitForUnMount, UnMount from the pipe or the caller, then CleanupMount.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Data.Sqlite;
using Bradeto.Common;
using WelvoNor;
using WelvoNor.Connectors;
using WelvoNor.CacheSystem;
using WelvoNor.Properties;

namespace WelvoNor
{
    public class Volume
    {
        FileSystem _fileSystem;
        /// <summary>
        /// Keeps _fileSystem reachable while allocated; it is freed in UnMount on success, or in
        /// Mount when Init fails.
        /// </summary>
        GCHandle _handleFileSystem;
        private PipeServer _pipeServer;

        /// <summary>
        /// Static, so every Volume in the process shares it; UnMount sets it and nothing in this
        /// class resets it, so later WaitForUnMount calls return at once.
        /// </summary>
        static ManualResetEvent eventShutDown = new ManualResetEvent(false);

        private Logger _logger;

        LoggerInstance Log;

        CacheSystem.CacheManager cacheManager;

        VolumeStatus volumeStatus;

        /// <summary>
        /// Stays null unless the site has auto checkout enabled and its connector supports
        /// checkout; each use repeats that check.
        /// </summary>
        FileAutoCheckout? autoCheckout = null;

        // Set by constructor
        UserParams userParams;

        // Legacy properties
        public bool SupportsQuota { get; set; }

        /// <summary>
        /// Created with the instance; the constructor sets its logger, and Mount fills in the
        /// connector manager and both parameter sets.
        /// </summary>
        public VolumeParams VolumeParams { get; set; } = new VolumeParams();

        /// <summary>
        /// When false, Mount skips drive-letter selection, file system Init and the pipe server,
        /// and UnMount skips the file system unmount, but the cache and connector are still built.
        /// </summary>
        public bool MountFileSystemEnable { get; set; } = true;

        public Volume(Logger theLogger, UserParams theUserParams)
        {
            userParams = theUserParams;
            _logger = theLogger;
            Log = new LoggerInstance(_logger, Logger.SubSystem.Volume);

            VolumeParams.Logger = _logger;

        }

        public CacheManager GetCacheManager()
        {
            return cacheManager;
        }

        /// <summary>
        /// Returns early with an error when no drive letter can be used or Connect fails; otherwise
        /// the result stays Ok unless file system Init fails.
        /// </summary>
        public WDAPIResult Mount(SiteParams siteParams, string pipeName, bool autoDriveSelect)
        {
            WDAPIResult toReturn = WDAPIResult.Ok();

            // Check deviceless if not then adjust the mount drive selected
            if (MountFileSystemEnable)
            {
                // On Windows with a device-backed connection the requested drive letter is
                // checked; deviceless connections and other platforms get a mount point derived
                // from the site and user parameters.
                if (Utility.IsWindows() && !siteParams.DevicelessConnection)
                {
                    string driveLetter = siteParams.DriveLetter;

                    // Adds a trailing backslash before the existence test, so "X:" becomes "X:\".
                    if (!driveLetter.EndsWith('\\'))
                    {
                        driveLetter += "\\";
                    }
                    // Only a taken letter changes anything here; a free requested letter leaves
                    // DriveLetterUsed as it is.
                    if (Utility.DriveExists(driveLetter))
                    {
                        // Either the user setting or the caller's flag allows falling back to any
                        // free letter; with neither set, a taken letter fails the mount.
                        if (userParams.AutoDriveSelect || autoDriveSelect)
                        {
                            string? newDriveLetter = Utility.GetFreeDriveLetter();

                            if (newDriveLetter == null)
                            {
                                return toReturn.SetError(WDErrorCode.DriveAlreadyExists,
                                   "Drive letter '" + siteParams.DriveLetter + "' already in use");
                            }

                            siteParams.DriveLetterUsed = newDriveLetter;
                        }
                        else
                        {
                            return toReturn.SetError(WDErrorCode.DriveAlreadyExists,
                                "Drive letter '" + siteParams.DriveLetter + "' already in use");
                        }
                    }
                }
                else
                {
                    siteParams.DriveLetterUsed = Utility.GetMountPoint(siteParams,userParams);
                }
            }

            userParams.CreateDirectories();

            string dbFileSpec = Utility.Combine(Utility.GetAppDataFolder(), "VolumeStatus.db");
            // The constructor opens the database, creates the tables, clears old transfer rows and
            // writes a "mounting" row; whatever DriveLetterUsed holds at this point is stored as
            // the mount path.
            volumeStatus = new VolumeStatus(dbFileSpec, siteParams.Guid, siteParams.SiteName, siteParams.DriveLetterUsed, _logger);

            ConnectorManager connectorManager = new ConnectorManager(siteParams, userParams, _logger);

            // Progress, end and error events are routed into the status database through the
            // handlers at the end of this class.
            connectorManager.OnTransfer += OnFileTransfer;
            connectorManager.OnTransferStart += OnFileTransferStart;
            connectorManager.OnTransferEnd += OnFileTransferEnd;
            connectorManager.OnError += OnError;

            VolumeParams.ConnectorManager = connectorManager;
            VolumeParams.SiteParams = siteParams;
            VolumeParams.UserParams = userParams;

            cacheManager = new CacheSystem.CacheManager(connectorManager, userParams, siteParams, _logger);

            // Auto checkout hooks three connector events and passes check-in and check-out notices
            // back to the cache manager.
            if (siteParams.AutoCheckoutEnabled && siteParams.ConnectorSupportsCheckout)
            {
                Log.Info("Initializing auto file checkout/locking");
                autoCheckout = new FileAutoCheckout(_logger, cacheManager.ConnectorManager, siteParams, cacheManager.CancelToken);
                connectorManager.OnRemoteFilePreprocess += autoCheckout.UpdateFileFilter;
                connectorManager.OnRemoteFileAction += autoCheckout.OnRemoteFileAction;
                connectorManager.OnRemoteFileError += autoCheckout.ErrorFileFilter;
                autoCheckout.OnCheckIn += cacheManager.OnCheckIn;
                autoCheckout.OnCheckOut += cacheManager.OnCheckOut;
            }

            // LogSettings reads VolumeParams.SiteParams, so it has to run after that property is
            // assigned above.
            LogSettings();

            // Lets the cache tell the mounted file system about directory changes through
            // OnNotifyChangeDirectory.
            cacheManager.OnNotifyChangeDirectory = OnNotifyChangeDirectory;

            // Table creation has no further effect here, but transfer rows for this site are
            // cleared a second time.
            volumeStatus.Initialize();

            // A failed connect returns before the file system exists or the handle is allocated,
            // and the status row stays at "mounting".
            toReturn = connectorManager.Connect();
            if (toReturn.Failure)
            {
                return toReturn;
            }

            if (siteParams.AutoCheckoutEnabled && siteParams.ConnectorSupportsCheckout)
            {
                // Files left checked out are checked in after connecting and before the file
                // system is exposed.
                cacheManager.CheckInFiles();
            }

            _fileSystem = new FileSystemWinfsp(_logger, cacheManager);
            // GCHandle.Alloc with the default handle type keeps the file system object from being
            // garbage collected until Free is called.
            _handleFileSystem = GCHandle.Alloc(_fileSystem);

            if (siteParams.AutoCheckoutEnabled && siteParams.ConnectorSupportsCheckout)
            {
                _fileSystem.OnOpenFileFilter += autoCheckout.OpenFileFilter;
                _fileSystem.OnCloseFileFilter += autoCheckout.CloseFileFilter;
            }

            // The connector is borrowed only for the quota query and released when the using block
            // disposes the context.
            using (ConnectorContext connectorContext = new ConnectorContext(cacheManager.ConnectorManager))
            {
                Connector connector = connectorContext.Connector;
                // Without quota, TotalSpace and FreeSpace keep the file system's own values and
                // SupportsQuota stays false.
                if (connector.GetQuota())
                {
                    _fileSystem.TotalSpace = connector.TotalSpace;
                    _fileSystem.FreeSpace = connector.FreeSpace;
                    SupportsQuota = true;
                }
            }

            if (MountFileSystemEnable)
            {
                if (_fileSystem.Init())
                { 
                    // The pipe server starts only after a successful Init, so pipe commands such
                    // as dismount only reach a mounted file system.
                    _pipeServer = new PipeServer();
                    _pipeServer.Init(pipeName, ProcessCommand);

                    // Moves the database row from "mounting" to "mounted".
                    volumeStatus.MountStatus = VolumeStatus.MountStatusMounted;
                    volumeStatus.UpdateStatus();

                    // on separate thread
                    _ = Task.Run(() =>
                        {
                            try
                            {
                                Environment.SetEnvironmentVariable("WebDriveMount", siteParams.DriveLetterUsed, EnvironmentVariableTarget.User);
                            }
                            catch (Exception)
                            {

                            }
                        });
                }
                else
                {
                    Log.Info("file system initialization failed");

                    // Frees the handle so the file system object can be collected; the result
                    // carries the error, and the status row stays at "mounting".
                    _handleFileSystem.Free();
                    toReturn.SetError(WDErrorCode.DriverInitializationFailed, Resources.DriverInitializationFailed);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// With failIfOpenFiles set, any open cache file makes the call return FilesAreOpen and
        /// leaves the mount alone. Otherwise it unmounts the file system, optionally waits for
        /// transfers and open handles, and purges auto-checked-out files; exceptions are logged and
        /// not thrown.
        /// </summary>
        public WDAPIResult UnMount(bool wait = false, bool failIfOpenFiles = false)
        {
            WDAPIResult unMountResult = new WDAPIResult();

            Log.Info("Dismounting volume ...");

            try
            {
                // Should we fail if there are open files?
                if (failIfOpenFiles)
                {
                    List<CacheFile> openCacheFiles = cacheManager.GetOpenCacheFiles(false, true);
                    if (openCacheFiles != null && openCacheFiles.Count > 0)
                    {
                        unMountResult.SetError(WDErrorCode.FilesAreOpen, Resources.FilesAreOpen);

                        Log.Info($"Failing dismount due to {openCacheFiles.Count} open files");

                        // Each file is logged and then released. The early return still runs the
                        // finally block, but because the result holds an error, the pipe server
                        // keeps running and the shutdown event stays unset.
                        foreach(CacheFile cacheFile in openCacheFiles)
                        {
                            Log.Info("File '" + cacheFile.CacheInfo.FileSpec + "' is currently open");
                            cacheFile.Release();
                        }
                        return unMountResult;
                    }
                }

                if (MountFileSystemEnable)
                {
                    Log.Info("Calling file system unmount");
                    // Uses the drive letter settled during Mount, which may differ from the one
                    // the site requested.
                    _fileSystem.UnMount(VolumeParams.SiteParams.DriveLetterUsed);
                    Log.Info("File system dismount complete");
                }

                // if not quite, wait for transfers to occur
                if (wait)
                {
                    // whats pending send them and wait, otherwise we lose files
                    // aka wait for the current transfers queue to be empty
                    // wait for any open files ... aka release not the handle.
                    Log.Info("Waiting in dismount for any transfers");
                    // Transfers are drained before open handles are awaited; both waits start only
                    // after the file system unmount.
                    _fileSystem.WaitForTransfers();
                    Log.Info("Waiting for open file handles");
                    cacheManager.WaitOnOpenFileHandles();
                    Log.Info("Finished waiting for transfers");
                }


                if (VolumeParams.SiteParams.AutoCheckoutEnabled && VolumeParams.SiteParams.ConnectorSupportsCheckout)
                {
                    // Uses the same guard as Mount, which is where autoCheckout is created.
                    autoCheckout.PurgeCheckedOutFiles();
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, and the finally block then decides from
                // unMountResult whether to shut down.
                Log.Error("Caught Exception: in UnMount()", ex);
            }
            finally
            {
                // must return ok or worker keeps retrying.
                if (unMountResult.IsSuccess)
                {
                    // _pipeServer is null when Mount never reached a successful Init.
                    if (_pipeServer != null)
                    {
                        _pipeServer.Shutdown(false);
                    }

                    _handleFileSystem.Free();
                    eventShutDown.Set();
                }
            }

            Log.Info($"Dismount complete. Status={unMountResult.IsSuccess}");

            return unMountResult;
        }

        // Wait on an event safely returns
        public void WaitForUnMount()
        {
            // With a 60-second timeout, each interval that passes without the shutdown event
            // refreshes the status row, so LastUpdateTime advances about once a minute while the
            // volume is mounted.
            TimeSpan timeSpan = new TimeSpan(0, 0, 60);

            Log.Info("Waiting for unmount to occur ...");

            while (!eventShutDown.WaitOne(timeSpan))
            {
                volumeStatus.UpdateStatus();
            }

            Log.Info("Shutdown event is signalled, exiting WaitForUnmount");
        }

        public void CleanupMount()
        {
            Log.Info("Cleaning up volume after dismount");

            // volumeStatus is null when Mount was never called.
            if (volumeStatus != null)
            {
                // Deletes this site's transfer and status rows and closes the database connection.
                volumeStatus.Dismount();
            }
        }

        /// <summary>
        /// Writes a snapshot of cache, connection, drive and connector settings to the log and
        /// changes nothing.
        /// </summary>
        public void LogSettings()
        {
            SiteParams siteParams = VolumeParams.SiteParams;

            Log.Info($"Logging Level: {userParams.LoggingLevel}");

            Log.Info($"Cache Files: {siteParams.CacheParams.File.Enable} Folders: {siteParams.CacheParams.Directory.Enable}");

            if (siteParams.CacheParams.EnableCacheSizeLimit)
            {
                long cacheLimitInBytes = siteParams.CacheParams.GetCacheLimitInBytes();
                Log.Info("Cache is limited to " + Utility.FormatBytes(cacheLimitInBytes));
            }

            Log.Info($"Server change list enable: {siteParams.CacheParams.ServerChangeListEnable}");

            if (siteParams.CacheParams.CustomizeCacheSettings)
            {
                Log.Info("User has specified custom cache settings");
            }

            LogCacheFileParams(siteParams, siteParams.CacheParams.File, "Files");

            LogCacheFileParams(siteParams, siteParams.CacheParams.Directory, "Folders");

            if (siteParams.ConnectorSupportsChangeList)
            {
                Log.Info($"Cache list enabled: {siteParams.CacheParams.ServerChangeListEnable}  poll Interval: {siteParams.CacheParams.ServerChangeListPollIntervalSeconds}");
            }

            Log.Info($"Cache temporary office files: {siteParams.CacheTemporaryOfficeFiles}");

            Log.Info($"Auto checkout: {siteParams.AutoCheckoutEnabled} fileTypes: {siteParams.AutoCheckoutFileTypes}");
            Log.Info($"Lock owner: {siteParams.LockOwner} Using: {siteParams.GetLockOwner()}");

            Log.Info($"Root folder enable: {siteParams.RootFolderEnable} folder: '{siteParams.RootFolder}' server id: {siteParams.RootFolderServerId}");
            Log.Info($"Default Directory: " + siteParams.DefaultDirectory);

            Log.Info($"Server Url: " + siteParams.ServerUrl);

            Log.Info($"Connection limit: {siteParams.ConnectionLimit}  Timeout: {siteParams.ConnectionTimeout}");

            Log.Info($"Custom port enable: {siteParams.ServerPortEnable} port: {siteParams.ServerPortNumber}");

            Log.Info($"Deviceless: {siteParams.DevicelessConnection}  Global: {siteParams.DriveLetterGlobal} Allow Map drive: {siteParams.AllowUsersToMapDrive}");

            Log.Info($"Drive readonly: {siteParams.DriveReadOnly}");

            Log.Info($"Bucket Name: {siteParams.BucketName} Region: {siteParams.Region}");

            Log.Info($"Enable Thumbnails: {siteParams.EnableThumbnails}");

            Log.Info($"Quota Enable: {siteParams.QuotaEnable}");

            Log.Info($"Set file information after upload: {siteParams.SetFileInformationEnable}");

            if (siteParams.IsConnectorFTP)
            {
                Log.Info($"Passive: {siteParams.FtpPassive} SSL Mode: {siteParams.FtpSSLMode}");
                Log.Info($"FTP Initial Commands: {siteParams.FtpInitialCommands}");
            }

            if (siteParams.IsConnectorGraph)
            {
                Log.Info($"Using graph V1 authentication: {siteParams.GraphAuthV1}");
            }

        }

        /// <summary>
        /// Logs the limits, flush setting and validation mode for one cache category; it is called
        /// once for files and once for folders.
        /// </summary>
        private void LogCacheFileParams(SiteParams siteParams, CacheFileParams fileParams, string fileType)
        {
            Log.Info("Cache settings for '" + fileType + "'");

            if (fileParams.EnableMaxFileCount)
            {
                Log.Info($"    Cached {fileType} limited to {fileParams.MaxFileCount}");
            }

            Log.Info($"    Flush on connect for {fileType}: {fileParams.FlushOnConnect}");

            // The validation mode is logged only when the server change list is not in use, either
            // because the connector lacks it or because it is disabled.
            if (!siteParams.ConnectorSupportsChangeList || !siteParams.CacheParams.ServerChangeListEnable)
            {
                if (fileParams.ValidateMode == ValidationMode.Compare)
                {
                    Log.Info($"    Validate {fileType} by Comparison");
                }
                else if (fileParams.ValidateMode == ValidationMode.Expiration)
                {
                    Log.Info($"    Validate {fileType} by expiration time: {fileParams.ExpireTime} {fileParams.GetExpireTimeUnit()}");
                }
                else
                {
                    Log.Info("    No validation enabled for " + fileType);
                }
            }

            Log.Info($"    Validate and update files in background: {fileParams.UpdateStaleFilesInBackground}  interval: {fileParams.ValidateThrottleIntervalSeconds} {fileParams.GetValidateTimeUnit()} IntervalInSeconds: {fileParams.ValidateIntervalInSeconds}");
        }

        /// <summary>
        /// Handles one JSON command from the pipe and hands back the result through Response. Every
        /// path except "openfiles" ends with apiResult's JSON, while "openfiles" writes Response
        /// itself. Any exception, including malformed JSON, becomes an InvalidParameter error that
        /// echoes the raw command.
        /// </summary>
        private void ProcessCommand(string Command, ref string Response)
        {
            WDAPIResult apiResult = new WDAPIResult();
            bool usedResponse = false;

            try
            {
                PipeCommand cmd = JsonConvert.DeserializeObject<PipeCommand>(Command);
                if (cmd.Command == "dismount")
                {
                    // The dismount result goes back to the pipe client; a FilesAreOpen error
                    // leaves the volume mounted.
                    apiResult = UnMount(cmd.Wait, cmd.FailIfOpenFiles);
                }
                else if (cmd.Command == "openfiles")
                {
                    // usedResponse keeps the generic apiResult JSON below from overwriting this
                    // text.
                    cacheManager.GetOpenFileState(out Response);
                    usedResponse = true;
                }                
                else if (cmd.Command == "flushcache")
                {
                    Log.Info("Processing flush cache command from CLI or UI");
                    cacheManager.FlushFiles(cmd.FlushFiles, cmd.FlushFolders);
                    Log.Info("Done flushing files for CLI or UI request");
                }
                else if (cmd.Command == "offline")
                {
                    // "add" and "remove" change the OfflineFiles table; they and "refresh" then
                    // reload it and fetch the offline files. Any other option does nothing.
                    if (cmd.Offline.Option == "add")
                    {
                        var offlineInfo = new OfflineFileInfo { FileSpec = cmd.Offline.FileSpec, IncludeSubdirectories = cmd.Offline.ApplySubdirectories };
                        // IsDirectory is true only when the lookup succeeds and reports a
                        // directory; a failed lookup records the entry as a file.
                        offlineInfo.IsDirectory = cacheManager.FileGetInfo(cmd.Offline.FileSpec, out var info).Success && info.IsDirectory;
                        cacheManager.CacheDatabase.OfflineFileAdd(offlineInfo.FileSpec, ref offlineInfo);
                    }
                    else if (cmd.Offline.Option == "remove")
                    {
                        cacheManager.CacheDatabase.OfflineFileDelete(cmd.Offline.FileSpec);
                    }
                    if (cmd.Offline.Option is "add" or "remove" or "refresh")
                        cacheManager.OfflineFilesInitialize(false);
                }
                else if (cmd.Command == "fileinfo")
                {
                    CacheInfo cacheInfo;
                    // On success the cache info travels to the client inside the result JSON; on
                    // failure the lookup's error is copied in instead.
                    WDResult result = cacheManager.FileGetInfo(cmd.FileSpec, out cacheInfo);
                    if (result.Success)
                    {
                        apiResult.CacheInfo = cacheInfo;
                    }
                    else
                    {
                        apiResult.SetError(result);
                    }
                }

                else
                {
                    // The error text includes the full raw command string.
                    apiResult.SetError(WDErrorCode.InvalidCommand, "Unrecognized command " + Command);
                }

                if (!usedResponse)
                {
                    Response = apiResult.GetJson();
                }
            }
            catch (Exception e)
            {
                apiResult.SetError(WDErrorCode.InvalidParameter, "Error parsing command " + Command + " " + e.Message);
                Response = apiResult.GetJson();
            }
        }
    
        /// <summary>
        /// Connector errors become status rows that VolumeStatus deletes again 30 seconds later.
        /// </summary>
        private void OnError(string errorTitle, string errorMessage)
        {
            volumeStatus.ErrorReport(errorTitle, errorMessage);
        }

        /// <summary>
        /// Each progress event replaces the single row for that file, keyed by site and file spec.
        /// </summary>
        private void OnFileTransfer(object? sender, TransferEventArgs e)
        {
            volumeStatus.FileTransferUpdate(e);
        }

        private void OnFileTransferStart(object? sender, TransferEventArgs e)
        {
        }

        /// <summary>
        /// Keeps a finished transfer visible for a while before removing its row. With
        /// FileTransferWindowCloseDelaySeconds = 4, a failed transfer stays 8 seconds, a successful
        /// upload 4 seconds, and a download Math.Min(4 / 2, 1) = 1 second.
        /// </summary>
        private void OnFileTransferEnd(object? sender, TransferEventArgs e)
        {
            // The removal after the delay works from this clone taken when the event arrived.
            TransferEventArgs sendArgs = e.Clone();
            // Upload complete wait a couple seconds and send an update
            int delay = userParams.FileTransferWindowCloseDelaySeconds;
            if (!e.TransferInProgress && !e.TransferSucceeded)
            {
                // if it was unsuccessful show it for longer, delay is in seconds
                delay = delay * 2;
            }
            else if (!e.Uploading && delay != 0)
            {
                // downloading we usually don't need to see it. A one second
                // delay allows it to be seen and removed cutting the status
                // count in half.
                delay = Math.Min(delay / 2, 1);
            }

            // A zero delay, whether from the setting or from the download rule, removes the row at
            // once without starting a background task.
            if (delay != 0)
            {
                _ = Task.Run(async () =>
                {
                    // The final state is written first, so the end of the transfer is what shows
                    // during the delay.
                    volumeStatus.FileTransferUpdate(e);
                    await Task.Delay(delay * 1000);
                    volumeStatus.FileTransferRemove(sendArgs);
                });
            }
            else
            {
                volumeStatus.FileTransferRemove(e);
            }
        }

        /// <summary>
        /// Called by the cache manager; it passes the changed path on to the mounted file system,
        /// with a log line before and after.
        /// </summary>
        private void OnNotifyChangeDirectory(string fileSpec)
        {
            Log.Info("Notify file system of change for '" + fileSpec + "'");

            _fileSystem.NotifyDirectoryChange(fileSpec);

            Log.Info("Completed notification of file system change for '" + fileSpec + "'");
        }
    }

}
