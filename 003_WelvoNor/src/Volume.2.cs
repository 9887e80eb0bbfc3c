/*
 * Mounts one remote site as a local drive or mount point and tears it down again, tying together a
 * connector manager, a cache manager, optional auto-checkout, the file system wrapper, a
 * named-pipe command server and a SQLite-backed status record. Mount picks the drive letter,
 * builds these objects and wires their events, connects, reads quota, and finally initializes the
 * file system and pipe server. UnMount reverses that and signals a process-wide event that
 * releases WaitForUnMount, after which CleanupMount removes the status record. Commands arriving
 * on the pipe are parsed as JSON in ProcessCommand and sent to the cache manager or to UnMount.
 */
using Newtonsoft.Json;
using WelvoNor.CacheSystem;
using WelvoNor.Connectors;
using WelvoNor.Properties;
using System.Data.Common;
using System.Runtime.InteropServices;
using Directory = System.IO.Directory;

namespace WelvoNor
{
    public class Volume
    {
        FileSystem _fileSystem;
        /// <summary>
        /// Prevents the garbage collector from reclaiming _fileSystem while mounted; allocated in
        /// Mount once the file system is built, and freed either when its Init fails or at the end
        /// of a successful UnMount.
        /// </summary>
        GCHandle _handleFileSystem;
        /// <summary>
        /// Static, so it is shared by every Volume in the process, and it is never reset: once any
        /// UnMount succeeds, every current and later WaitForUnMount call returns.
        /// </summary>
        static ManualResetEvent eventShutDown = new(false);
        PipeServer _pipeServer;
        private Logger _logger;
        private LoggerInstance Log;
        private CacheManager cacheManager;
        private VolumeStatus volumeStatus;
        /// <summary>
        /// Stays null unless the site has auto checkout enabled and its connector supports
        /// checkout; every use below repeats that same two-part check before touching it.
        /// </summary>
        private FileAutoCheckout autoCheckout = null;

        /// <summary>
        /// Parameters for connecting to and authenticating on a specific site
        /// </summary>
        public VolumeParams VolumeParams { get; set; } = new VolumeParams();
        private UserParams userParams;
        /// <summary>
        /// When false, Mount skips drive-letter selection, file system Init and the pipe server,
        /// and UnMount skips the file system unmount, so the volume only connects and builds its
        /// cache.
        /// </summary>
        public bool MountFileSystemEnable { get; set; } = true;

        /// <summary>
        /// Set true only in Mount, when the connector reports quota; the file system's TotalSpace
        /// and FreeSpace are then filled from the connector.
        /// </summary>
        public bool SupportsQuota { get; set; }

        /// <summary>
        /// Initializes an instance of the Volume class.
        /// </summary>
        public Volume(Logger theLogger, UserParams theUserParams)
        {
            userParams = theUserParams;
            _logger = theLogger;
            Log = new(_logger, Logger.SubSystem.Volume);
            // VolumeParams shares the logger from the start; its site, user and connector fields
            // are filled later by Mount.
            this.VolumeParams.Logger = _logger;
        }

        public CacheManager GetCacheManager()
        {
            return cacheManager;
        }

        /// <summary>
        /// Initialize the volume and mount the drive letter.
        /// </summary>
        /// <param name="siteParams"></param>
        /// <param name="pipeName"></param>
        /// <param name="autoDriveSelect"></param>
        public WDAPIResult Mount(SiteParams siteParams, string pipeName, bool autoDriveSelect)
        {
            // Returns early with an error when the drive letter is taken or Connect fails, before
            // the file system or pipe server exist; a driver init failure is reported at the end
            // instead. siteParams is changed in place, since DriveLetterUsed may be assigned here.
            WDAPIResult rc = WDAPIResult.Ok();

            if (MountFileSystemEnable)
            {
                if (Utility.IsWindows() && !siteParams.DevicelessConnection)
                {
                    // Make sure that the specified drive letter is not in use
                    var driveLetter = siteParams.DriveLetter;
                    // Appending the backslash turns a value such as "X:" into the root path "X:\"
                    // before asking whether that drive exists.
                    if (!driveLetter.EndsWith('\\'))
                    {
                        driveLetter += "\\";
                    }
                    if (Utility.DriveExists(driveLetter))
                    {
                        // Either the saved user setting or the caller's argument allows moving to
                        // another free letter; siteParams.DriveLetter keeps the configured letter
                        // and only DriveLetterUsed changes.
                        if ( userParams.AutoDriveSelect || autoDriveSelect)
                        {
                            var dl = Utility.GetFreeDriveLetter();
                            if (dl == null)
                            {
                                // No free letter is left, so this reports the same error as when
                                // auto-select is off.
                                return rc.SetError(WDErrorCode.DriveAlreadyExists, "Drive letter '" + siteParams.DriveLetter + "' already in use");
                            }
                            siteParams.DriveLetterUsed = dl;
                        }
                        else
                        {
                            return rc.SetError(WDErrorCode.DriveAlreadyExists, "Drive letter '" + siteParams.DriveLetter + "' already in use");
                        }
                    }
                }
                else
                {
                    // Off Windows, or for a deviceless connection, there is no drive letter; the
                    // mount point computed from the site and user settings takes its place.
                    siteParams.DriveLetterUsed = Utility.GetMountPoint(siteParams, userParams);
                }
            }

            userParams.CreateDirectories();

            // The status database is one file in the application data folder shared by all sites;
            // rows are told apart by the site Guid.
            var connectionDb = Utility.Combine(Utility.GetAppDataFolder(), "VolumeStatus.db", false);
            // Constructing VolumeStatus opens the database and, for a named site, writes this
            // site's row with status "mounting".
            volumeStatus = new VolumeStatus(connectionDb, siteParams.Guid, siteParams.SiteName, siteParams.DriveLetterUsed, _logger);

            var connectorManager = new ConnectorManager(siteParams, userParams, _logger);
            // Transfer progress and connector errors are forwarded to volumeStatus, which records
            // them in its TransferInfo table.
            connectorManager.OnTransfer += OnFileTransfer;
            connectorManager.OnTransferStart += OnFileTransferStart;
            connectorManager.OnTransferEnd += OnFileTransferEnd;
            connectorManager.OnError += OnError;

            // These must be set before LogSettings below, which reads VolumeParams.SiteParams.
            VolumeParams.ConnectorManager = connectorManager;
            VolumeParams.SiteParams = siteParams;
            VolumeParams.UserParams = userParams;
          
            cacheManager = new CacheManager(connectorManager, userParams, siteParams, _logger);

            if (siteParams.AutoCheckoutEnabled && siteParams.ConnectorSupportsCheckout)
            {
                Log.Info("Initializing auto file checkout/locking");
                // Built on the cache manager's connector manager and cancellation token, so its
                // work is tied to the cache's lifetime.
                autoCheckout = new(_logger, cacheManager.ConnectorManager, siteParams, cacheManager.CancelToken);
                
                // Remote file events pass through the auto-checkout filters, and its check-in and
                // check-out events are reported back to the cache manager.
                connectorManager.OnRemoteFilePreprocess +=  autoCheckout.UpdateFileFilter;
                connectorManager.OnRemoteFileAction += autoCheckout.OnRemoteFileAction;
                connectorManager.OnRemoteFileError += autoCheckout.ErrorFileFilter;

                autoCheckout.OnCheckIn += cacheManager.OnCheckIn;
                autoCheckout.OnCheckOut += cacheManager.OnCheckOut;
            }

            LogSettings();

            // Lets the cache manager ask the file system to announce a changed directory; the
            // handler uses _fileSystem, which is only created further down.
            cacheManager.OnNotifyChangeDirectory = OnNotifyChangeDirectory;

            // Runs the table setup again and deletes this site's leftover TransferInfo rows.
            volumeStatus.Initialize();

            // On failure the result is returned as is; the file system and pipe server are not
            // created and the status row still reads "mounting".
            rc = connectorManager.Connect();
            if (rc.Failure )
            {
                return rc;
            }

            if (siteParams.AutoCheckoutEnabled && siteParams.ConnectorSupportsCheckout)
            {
                // If there are any files that we left checked out, check them in
                cacheManager.CheckInFiles();
            }

            _fileSystem = new FileSystem(_logger, cacheManager);
            // Freed again in the driver-init failure branch below or in UnMount's finally block.
            _handleFileSystem = GCHandle.Alloc(_fileSystem);

            if (siteParams.AutoCheckoutEnabled && siteParams.ConnectorSupportsCheckout)
            {
                _fileSystem.OnOpenFileFilter += autoCheckout.OpenFileFilter;
                _fileSystem.OnCloseFileFilter += autoCheckout.CloseFileFilter;
            }


            // When GetQuota returns false the file system keeps its own TotalSpace and FreeSpace
            // values and SupportsQuota stays false.
            using (ConnectorContext ctx = new(cacheManager.ConnectorManager))
            {
                Connector connector = ctx.Connector;
                if ( connector.GetQuota() )
                {
                    _fileSystem.TotalSpace = connector.TotalSpace;
                    _fileSystem.FreeSpace = connector.FreeSpace;
                    SupportsQuota = true;
                }
            }

            if (MountFileSystemEnable)
            {
                // Only after the driver initializes does the pipe server start and the stored
                // status become "mounted".
                if (_fileSystem.Init())
                {
                    _pipeServer = new PipeServer();
                    // ProcessCommand handles every request that arrives on this pipe name.
                    _pipeServer.Init(pipeName, ProcessCommand);

                    volumeStatus.MountStatus = "mounted";
                    volumeStatus.UpdateStatus();

                    // Publishing the mount point to a user environment variable runs on a
                    // background task, so Mount returns without waiting for it.
                    Task.Run(() =>
                    {
                        // We don't care if this fails so just catch the exceptions
                        try
                        {
                            Environment.SetEnvironmentVariable("WebDriveMount", siteParams.DriveLetterUsed, EnvironmentVariableTarget.User);
                        }
                        catch (Exception) { }
                    });

                }
                else
                {
                    // The file system failed to start, so its handle is released here; no pipe
                    // server exists and the status row is not set to "mounted".
                    _handleFileSystem.Free();
                    rc.SetError(WDErrorCode.DriverInitializationFailed, Resources.DriverInitializationFailed);
                }
            }

            return rc;
        }

        /// <summary>
        /// Returns FilesAreOpen without dismounting when failIfOpenFiles is set and cached files
        /// are open; otherwise it unmounts the file system, optionally waits for transfers and open
        /// handles, purges auto-checkout files and shuts down.
        /// </summary>
        public WDAPIResult UnMount(bool wait = false, bool failIfOpenFiles=false)
        {
            // The finally block tears down only while rc is still a success, so the open-files
            // error path leaves the volume fully mounted.
            WDAPIResult rc = new ();
            Log.Info("Dismounting volume ...");
            try
            {
                if (failIfOpenFiles)
                {
                    var openFiles = cacheManager.GetOpenCacheFiles(false, true);
                    if (openFiles != null && openFiles.Count > 0)
                    {
                        rc.SetError(WDErrorCode.FilesAreOpen, Resources.FilesAreOpen);
                        var errorMsg = $"Failing dismount due to {openFiles.Count} open files";
                        Log.Info(errorMsg);
                        // Each open file is logged and then released before returning the error.
                        foreach (var file in openFiles)
                        {
                            Log.Info($"File '{file.CacheInfo.FileSpec}' is currently open");
                            file.Release();
                        }
                        return rc;
                    }
                }

                if (MountFileSystemEnable)
                {
                    Log.Info("Calling file system unmount");
                    // Unmounts the mount point that Mount stored in DriveLetterUsed.
                    _fileSystem.UnMount(this.VolumeParams.SiteParams.DriveLetterUsed);
                    Log.Info("File system dismount complete");
                }

                if (wait)
                {
                    Log.Info("Waiting in dismount for any transfers");
                    // Transfers are awaited first, then open cache handles; both waits happen only
                    // when the caller asked for them.
                    _fileSystem.WaitForTransfers();
                    Log.Info("Waiting for open file handles");
                    cacheManager.WaitOnOpenFileHandles();
                    Log.Info("Finished waiting for transfers");
                }

                if (this.VolumeParams.SiteParams.AutoCheckoutEnabled && this.VolumeParams.SiteParams.ConnectorSupportsCheckout)
                {
                    // Remove all of the checked out files 
                    autoCheckout.PurgeCheckedOutFiles();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged and leave rc unchanged, so a dismount that otherwise
                // succeeded still shuts the pipe and releases waiters.
                Log.Error("Caught Exception: in UnMount()", ex);
            }
            finally
            {
                if ( rc.IsSuccess)
                {
                    if (_pipeServer != null)
                    {
                        _pipeServer.Shutdown(false);
                    }
                    _handleFileSystem.Free();
                    // Wakes WaitForUnMount; reached only when the dismount succeeded.
                    eventShutDown.Set();
                }
            }

            Log.Info($"Dismount complete. Status={rc.IsSuccess}");

            return rc;
        }

        public void WaitForUnMount()
        {
            // Blocks until a successful UnMount; every 60 seconds without a signal it rewrites the
            // status row, so LastUpdateTime keeps advancing while mounted. Needs volumeStatus,
            // which Mount creates.
            TimeSpan timeout = new TimeSpan(0, 0, 60);
            Log.Info("Waiting for unmount to occur ...");
            while (!eventShutDown.WaitOne(timeout))
            {
                volumeStatus.UpdateStatus();
            }
            Log.Info("Shutdown event is signalled, exiting WaitForUnmount");
        }

        public void CleanupMount()
        {
            Log.Info("Cleaning up volume after dismount");
            // The null check covers a Mount that returned before creating volumeStatus, such as
            // when the drive letter was taken. Dismount deletes this site's rows and closes the
            // database connection.
            volumeStatus?.Dismount();
        }

        public void LogSettings()
        {
            // Reads the site settings from VolumeParams, so it works only after Mount has stored
            // them there.
            var siteParams = VolumeParams.SiteParams;

            Log.Info($"Logging Level: {userParams.LoggingLevel}");
            Log.Info($"Cache Files: {siteParams.CacheParams.File.Enable} Folders: {siteParams.CacheParams.Directory.Enable}");
            if (siteParams.CacheParams.EnableCacheSizeLimit)
            {
                var bytesLimit = siteParams.CacheParams.GetCacheLimitInBytes();
                Log.Info("Cache is limited to " + Utility.FormatBytes(bytesLimit));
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
            Log.Info("Lock owner: " + siteParams.LockOwner + " Using: " + siteParams.GetLockOwner());

            Log.Info($"Root folder enable: {siteParams.RootFolderEnable} folder: '{siteParams.RootFolder}' server id: {siteParams.RootFolderServerId}");
            Log.Info("Default Directory: " + siteParams.DefaultDirectory);
            Log.Info("Server Url: " + siteParams.ServerUrl);
            Log.Info($"Connection limit: {siteParams.ConnectionLimit}  Timeout: {siteParams.ConnectionTimeout}");
            Log.Info($"Custom port enable: {siteParams.ServerPortEnable} port: {siteParams.ServerPortNumber}");
            Log.Info($"Deviceless: {siteParams.DevicelessConnection}  Global: {siteParams.DriveLetterGlobal} Allow Map drive: {siteParams.AllowUsersToMapDrive}");
            Log.Info($"Drive readonly: {siteParams.DriveReadOnly}");
            Log.Info("Bucket Name: " + siteParams.BucketName + " Region: " + siteParams.Region);
            Log.Info($"Enable Thumbnails: {siteParams.EnableThumbnails}");
            Log.Info($"Quota Enable: {siteParams.QuotaEnable}");
            Log.Info($"Set file information after upload: {siteParams.SetFileInformationEnable}");
            if (siteParams.IsConnectorFTP)
            {
                Log.Info($"Passive: {siteParams.FtpPassive} SSL Mode: {siteParams.FtpSSLMode}");
                Log.Info("FTP Initial Commands: " + siteParams.FtpInitialCommands);
            }
            if (siteParams.IsConnectorGraph)
            {
                Log.Info($"Using graph V1 authentication: {siteParams.GraphAuthV1}");
            }
        }

        private void LogCacheFileParams(SiteParams siteParams, CacheFileParams fileParams, string fileType)
        {
            Log.Info("Cache settings for '"+ fileType +"'");
            if (fileParams.EnableMaxFileCount)
            {
                Log.Info($"    Cached {fileType} limited to {fileParams.MaxFileCount}");
            }
            Log.Info($"    Flush on connect for {fileType}: {fileParams.FlushOnConnect}");
            // Validation mode is logged only when server change lists are not in use, either
            // because the connector lacks them or because they are turned off.
            if (!siteParams.ConnectorSupportsChangeList || !siteParams.CacheParams.ServerChangeListEnable)
            {
                if (fileParams.ValidateMode == ValidationMode.Comparison)
                {
                    Log.Info("    Validate " + fileType + " by Comparison");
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
        /// Command is a JSON PipeCommand; Response is always set, to a JSON result or, for
        /// openfiles, to the cache manager's own text. Any exception during parsing or handling
        /// becomes an InvalidParameter error that echoes the raw command.
        /// </summary>
        private void ProcessCommand(string Command, ref string Response)
        {
            WDAPIResult rc = new WDAPIResult();
            bool bResponseCustom = false;
            try
            {
                PipeCommand cmd = JsonConvert.DeserializeObject<PipeCommand>(Command);
                if (cmd.Command == "dismount")
                {
                    // A dismount over the pipe runs UnMount, which on success also shuts down this
                    // pipe server.
                    rc = UnMount(cmd.Wait, cmd.FailIfOpenFiles);
                }
                else if (cmd.Command == "openfiles")
                {
                    cacheManager.GetOpenFileState(out Response);
                    bResponseCustom = true;
                }
                else if (cmd.Command == "flushcache")
                {
                    cacheManager.FlushFiles(cmd.FlushFiles, cmd.FlushFolders);
                }
                else if (cmd.Command == "offline")
                {
                    // Only the "refresh" option acts; other options return the result unchanged.
                    if (cmd.Offline.Option == "refresh")
                    {
                        cacheManager.OfflineFilesInitialize(false);
                    }
                }
                else if (cmd.Command == "fileinfo")
                {
                    CacheInfo fileInfo;
                    WDResult result = cacheManager.FileGetInfo(cmd.FileSpec, out fileInfo);
                    if (result.Success)
                    {
                        // The cached file details travel back inside the JSON result.
                        rc.CacheInfo = fileInfo;
                    }
                    else
                    {
                        rc.SetError(result);
                    }
                }
                else
                {
                    rc.SetError(WDErrorCode.InvalidCommand, "Unrecognized command " + Command);
                }

                if (!bResponseCustom)
                {
                    Response = rc.GetJson();
                }
            }
            catch (Exception ex)
            {
                rc.SetError(WDErrorCode.InvalidParameter, "Error parsing command " + Command + " " + ex.Message);
                Response = rc.GetJson();
            }
        }

        private void OnError(string errorTitle, string errorMessage)
        {
            volumeStatus.ErrorReport(errorTitle, errorMessage);
        }

        private void OnFileTransfer(object sender, TransferEventArgs e)
        {
            volumeStatus.FileTransferUpdate(e);
        }

        private void OnFileTransferStart(object sender, TransferEventArgs e)
        {
        }

        private void OnFileTransferEnd(object sender, TransferEventArgs e)
        {
            // The close delay is in seconds. With a 10-second setting a failed transfer stays 20
            // seconds, a finished download stays Math.Min(5, 1) = 1 second, and a finished upload
            // stays 10. With a 1-second setting a download gets 1 / 2 = 0 by integer division and
            // is removed at once.
            TransferEventArgs closeEventArgs = e.Clone();
            var closeDelay = userParams.FileTransferWindowCloseDelaySeconds;
            if (!e.TransferInProgress && !e.TransferSucceeded)
            {
                // Make the failure windows stay even longer
                closeDelay = closeDelay * 2;
            }
            else if (!e.Uploading && closeDelay != 0)
            {
                // leave download windows up for less time and also window display can be turned off
                closeDelay = Math.Min(closeDelay / 2, 1);
            }

            if (closeDelay != 0)
            {
                // The final state is written first so it is shown for the delay, then the row is
                // deleted; the copy taken on entry supplies the key for that later removal.
                Task.Run(async () =>
                    {
                        volumeStatus.FileTransferUpdate(e);
                        await Task.Delay(closeDelay * 1000);
                        volumeStatus.FileTransferRemove(closeEventArgs);
                    });
            }
            else
            {
                // Remove the transfer right away
                volumeStatus.FileTransferRemove(e);
            }
        }

        private void OnNotifyChangeDirectory(string fileSpec )
        {
            Log.Info($"Notify file system of change for '{fileSpec}'");
            // Reached through the cache manager's OnNotifyChangeDirectory callback set in Mount.
            _fileSystem.NotifyDirectoryChange(fileSpec);
            Log.Info($"Completed notification of file system change for '{fileSpec}'");
        }
    }
}
