/*
 * Runs one file transfer job, either a copy or move of listed sources or a two-way sync between
 * two folders, where each side may be a plain path or a mounted connection. Initialize loads user
 * settings, builds the logger and opens the volume status database; Run then calls ExecuteJob and
 * records the final state. ExecuteJob mounts connections as needed, scans sources into a list of
 * transfer items, decides an action for each item, creates folders, copies or deletes files while
 * publishing progress to VolumeStatus, and dismounts what it mounted. The reverseDirection flag is
 * shared state: once set, it makes path building, item creation and deduplication treat the
 * destination tree as the scanned side. The remaining classes are the job, status and schedule
 * data.
 */
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json;

namespace WelvoNor
{
    #region JobConnector class

    /// <summary>
    /// One end of a job; MountPath and MountedForJob are runtime values set by
    /// VerifyConnectionValid and are not serialized.
    /// </summary>
    public class JobConnector
    {
        public JobConnectorType Type { get; set; }
        public string ConnectionName { get; set; }
        public string ConnectionId { get; set; }
        [JsonIgnore]
        public string MountPath { get; set; }
        [JsonIgnore]
        public bool MountedForJob { get; set; }
    }

    #endregion

    #region JobExecute class

    public class JobExecute
    {
        /// <summary>
        /// Set by Initialize; every other method reads it, so Initialize must be called before Run.
        /// </summary>
        private TransferJob job;
        private UserParams userParams;

        private Logger logger;
        private LoggerInstance Log;

        /// <summary>
        /// Collects items from both the forward and the reverse scan; nothing in the class clears
        /// it, so an instance holds the items of one run.
        /// </summary>
        List<JobTransferItem> TransferItems = new List<JobTransferItem>();
        /// <summary>
        /// Counts only items whose action is Upload or Download; deletes and folder creation are
        /// not included in the progress total.
        /// </summary>
        int filesToTransfer = 0;
        VolumeStatus volumeStatus;
        JobStatus jobStatus = new JobStatus();

        /// <summary>
        /// Static, so it is shared by all instances; MountConnection replaces it on each call, and
        /// the static Process_Exited sets whichever event is current.
        /// </summary>
        static ManualResetEvent eventProcessExited;
        /// <summary>
        /// False during the forward scan; ExecuteJob sets it before the sync reverse scan and never
        /// resets it.
        /// </summary>
        bool reverseDirection = false;

        /// <summary>
        /// Always returns true; when user settings fail to load it falls back to a new UserParams,
        /// whose constructor fills in default folders.
        /// </summary>
        public bool Initialize(TransferJob theJob)
        {
            // save the job
            job = theJob;

            try
            {
                userParams = Utility.LoadUserParams();
            }
            catch (Exception)
            {
                userParams = new UserParams();
            }

            // Example: for job "Nightly" the log file is Nightly.txt in a TransferLogs folder
            // under the expanded LogFolder.
            string logFileSpec = Utility.Combine(Utility.MacroSubstitute(userParams.LogFolder), "TransferLogs", job.JobName + ".txt");

            // create logger instance to log messages
            Logger.SubSystem subSystems = 0;

            // LogSubsystemAll overrides the single flags; otherwise the mask is the OR of the
            // enabled ones. With UserParams defaults this gives CacheManager, Connector and
            // Volume.
            if (userParams.LogSubsystemAll)
            {
                subSystems = Logger.SubSystem.All;
            }
            else
            {
                if (userParams.LogSubsystemCacheManager)
                    subSystems |= Logger.SubSystem.CacheManager;
                if (userParams.LogSubsystemConnector)
                    subSystems |= Logger.SubSystem.Connector;
                if (userParams.LogSubsystemDatabase)
                    subSystems |= Logger.SubSystem.Database;
                if (userParams.LogSubsystemFileSystem)
                    subSystems |= Logger.SubSystem.FileSystem;
                if (userParams.LogSubsystemVolume)
                    subSystems |= Logger.SubSystem.Volume;
            }
            
            logger = new Logger(logFileSpec, subSystems, userParams.LogArchiveOnStartup);
            // The cast maps the settings enum to Logger.LogLevel by numeric value, so both enums
            // must keep matching numbers.
            logger.Level = (Logger.LogLevel)userParams.LoggingLevel;
            logger.LogToFile = userParams.LoggingEnable;
            Log = new LoggerInstance(logger, Logger.SubSystem.Volume);

            // open the volume status database
            string dbFileSpec = Utility.Combine(Utility.GetAppDataFolder(), "VolumeStatus.db");
            // The same VolumeStatus object also answers mount checks and supplies MountPath in
            // VerifyConnectionValid and MountConnection.
            volumeStatus = new VolumeStatus(dbFileSpec, null, null, null, logger);

            jobStatus.JobId = job.Id;
            jobStatus.JobName = job.JobName;
            // This state is first written to the database by the UpdateJobStatus call in
            // ExecuteJob.
            jobStatus.JobState = "running";

            return true;
        }

        /// <summary>
        /// The state is set to ready and saved whether ExecuteJob returned true or false, so a
        /// connection error recorded in JobError is saved with it. An exception escaping ExecuteJob
        /// skips this step.
        /// </summary>
        public bool Run()
        {
            // execute the job
            bool success = ExecuteJob();

            Log.Info($"Job completed at {DateTime.Now}");

            jobStatus.JobState = "ready";
            volumeStatus.UpdateJobStatus(jobStatus);

            return success;
        }

        /// <summary>
        /// Returns false only when a connector cannot be verified or mounted; errors on single
        /// items are logged and the job still returns true.
        /// </summary>
        public bool ExecuteJob()
        {
            Log.Info($"Starting transfer job {job.JobName} at {DateTime.Now}");

            jobStatus.JobProgress.Message = "Connecting";
            volumeStatus.UpdateJobStatus(jobStatus);

            // Both connectors must be checked before any scan, because GetSourceFileSpec and
            // GetRemoteFileSpec read the MountPath they set.
            if (!VerifyConnectionValid(job.Source))
                return false;

            if (!VerifyConnectionValid(job.Destination))
                return false;

            // Sync scans SourcePath forward, then DestinationPath in reverse to find files that
            // exist only at the destination; SourceFiles is not used in this mode.
            if (job.JobType == JobType.Sync)
            {
                Log.Info($"Synchronizing between source folder '{job.SourcePath}' and destination '{job.DestinationPath}'");

                JobSourceFileItem fileInfo = new JobSourceFileItem();
                fileInfo.FileSpec = GetSourceFileSpec(job.SourcePath);
                fileInfo.IsFolder = true;
                fileInfo.IncludeSubDirectories = true;

                ScanFile(fileInfo, fileInfo.FileSpec);

                Log.Info("Scanning destination for files that may not exist in source folder");
                // Must be set before the GetSourceFileSpec call below so the destination mount is
                // used, and before the scan so AddTransferItem swaps and deduplicates the items.
                reverseDirection = true;

                JobSourceFileItem revfileInfo = new JobSourceFileItem();
                revfileInfo.FileSpec = GetSourceFileSpec(job.DestinationPath);
                revfileInfo.IsFolder = true;
                revfileInfo.IncludeSubDirectories = true;

                ScanFile(revfileInfo, revfileInfo.FileSpec);
            }
            else
            {
                // Copy and move jobs scan each entry of SourceFiles; each entry may be a file or a
                // folder.
                if (job.Source.Type == JobConnectorType.Connection)
                {
                    Log.Info($"Source: '" + job.Source.ConnectionName + "'");
                }
                else
                {
                    Log.Info($"Source: 'FileSystem'");
                }

                if (job.Destination.Type == JobConnectorType.Connection)
                {
                    Log.Info($"Destination: '" + job.Destination.ConnectionName + "' Folder: " + job.DestinationPath);
                }
                else
                {
                    Log.Info($"Destination: FileSystem '" + job.DestinationPath + "'");
                }

                Log.Info("Scanning sources for files");

                foreach (JobSourceFileItem fileInfo in job.SourceFiles)
                {
                    // The entry in the job's list is rewritten in place with the mounted path.
                    fileInfo.FileSpec = GetSourceFileSpec(fileInfo.FileSpec);

                    Log.Info("scan source " + fileInfo.FileSpec);

                    ScanFile(fileInfo, fileInfo.FileSpec);
                }
            }

            Log.Info($"Source scan complete, examine destination");

            // examine the destination and determine what action is needed
            foreach (JobTransferItem destinationItem in TransferItems)
            {
                // Folder items only become Nothing in sync jobs whose one-side option does not
                // copy toward that side; copy and move jobs always keep them.
                if (destinationItem.Action == TransferAction.CreateFolder)
                {
                    Log.Info($"Found folder reverse {destinationItem.FromReverseScan}: '{destinationItem.Source.FileSpec}'");

                    // Sync makes a folder on the other side only when the one-side option copies there.
                    if (job.JobType == JobType.Sync && (destinationItem.FromReverseScan ? job.SyncIfExistsDestOnly != SyncOptionsIfExistsDestOnly.CopyFromDestToSource : job.SyncIfExistsSourceOnly != SyncOptionsIfExistsSourceOnly.CopyFromSourceToDest))
                    {
                        destinationItem.Action = TransferAction.Nothing;
                    }
                }
                else
                {
                    Log.Info($"Reverse: {destinationItem.FromReverseScan} '{destinationItem.Source.FileSpec}' Modified: {destinationItem.Source.LastWriteTime} Exists: {destinationItem.Source.Exists} dest: '{destinationItem.Destination.FileSpec}' Modified: {destinationItem.Destination.LastWriteTime} Exists: {destinationItem.Destination.Exists}");

                    // determine if we need to upload or download this file
                    if (job.JobType == JobType.Sync)
                    {
                        // The three SyncIfExistsBoth checks are separate ifs, and only the one
                        // matching the option changes the action.
                        if (destinationItem.Source.Exists && destinationItem.Destination.Exists)
                        {
                            if (job.SyncIfExistsBoth == SyncOptionsIfExistsBoth.CopyNewerOverOlder)
                            {
                                // Example, with a tolerance of one second: source written
                                // 10:00:00.4 and destination 10:00:01.2 give Nothing; a source
                                // written 10:00:05 gives Upload, which copies source over
                                // destination. Download copies the other way.
                                if (Utility.TimesAreEqual(destinationItem.Source.LastWriteTime, destinationItem.Destination.LastWriteTime, 1))
                                {
                                    // file times are within a second, don't copy
                                    destinationItem.Action = TransferAction.Nothing;
                                }
                                else if (destinationItem.Source.LastWriteTime > destinationItem.Destination.LastWriteTime)
                                {
                                    destinationItem.Action = TransferAction.Upload;
                                }
                                else
                                {
                                    destinationItem.Action = TransferAction.Download;
                                }
                            }

                            if (job.SyncIfExistsBoth == SyncOptionsIfExistsBoth.CopyFromSourceToDest)
                            {
                                destinationItem.Action = TransferAction.Upload;
                            }

                            if (job.SyncIfExistsBoth == SyncOptionsIfExistsBoth.CopyFromDestToSource)
                            {
                                destinationItem.Action = TransferAction.Download;
                            }
                        }

                        // If the option matches neither value checked here, the item keeps the
                        // action it had when created.
                        if (destinationItem.Source.Exists && !destinationItem.Destination.Exists)
                        {
                            // source item exists but not the destination
                            if (job.SyncIfExistsSourceOnly == SyncOptionsIfExistsSourceOnly.CopyFromSourceToDest)
                            {
                                destinationItem.Action = TransferAction.Upload;
                            }
                            if (job.SyncIfExistsSourceOnly == SyncOptionsIfExistsSourceOnly.DeleteFromSource)
                            {
                                destinationItem.Action = TransferAction.DeleteFromSource;
                            }
                        }

                        // This case comes from reverse-scan items, whose Source is the computed
                        // path in the source tree that ScanFileInfo found missing.
                        if (!destinationItem.Source.Exists && destinationItem.Destination.Exists)
                        {
                            // source item does not exist, but the destination does
                            if (job.SyncIfExistsDestOnly == SyncOptionsIfExistsDestOnly.CopyFromDestToSource)
                            {
                                destinationItem.Action = TransferAction.Download;
                            }
                            if (job.SyncIfExistsDestOnly == SyncOptionsIfExistsDestOnly.DeleteFromDest)
                            {
                                destinationItem.Action = TransferAction.DeleteFromDestination;
                            }
                        }
                    }
                    else
                    {
                        // For a missing destination, ScanFileInfo leaves LastWriteTime at its
                        // default DateTime.MinValue, so any real source time is newer and the file
                        // is uploaded.
                        if (job.TransferMode == JobTransferMode.CopyIfNewer)
                        {
                            if (destinationItem.Source.LastWriteTime > destinationItem.Destination.LastWriteTime)
                            {
                                destinationItem.Action = TransferAction.Upload;
                            }
                        }
                        else if (job.TransferMode == JobTransferMode.Always || !destinationItem.Destination.Exists)
                        {
                            // Any other mode copies only when the destination is missing, unless
                            // the mode is Always.
                            destinationItem.Action = TransferAction.Upload;
                        }
                    }
                }

                if (destinationItem.Action == TransferAction.Upload || destinationItem.Action == TransferAction.Download)
                {
                    filesToTransfer++;
                }
            }

            // The total is at least 1 whenever a copy succeeds, so the percentage division below
            // never divides by zero.
            jobStatus.JobProgress.TotalFilesToTransfer = filesToTransfer;
            jobStatus.JobProgress.FilesTransferred = 0;
            jobStatus.JobProgress.PercentComplete = 0;
            volumeStatus.UpdateJobStatus(jobStatus);

            // create all destination folders
            Log.Info($"Creating required folders ...");
            // Folders are made in a separate pass before any copy so copy targets have their
            // parent folders; CreateDirectory does nothing when a folder already exists.
            foreach (JobTransferItem fileInfo in TransferItems)
            {
                try
                {
                    if (fileInfo.Action == TransferAction.CreateFolder)
                    {
                        // Reverse-scan folders exist only on the destination side, so their
                        // counterpart is created in the source tree.
                        if (fileInfo.FromReverseScan)
                        {
                            Log.Info("Creating source folder '" + fileInfo.Source.FileSpec + "'");
                            System.IO.Directory.CreateDirectory(fileInfo.Source.FileSpec);
                        }
                        else
                        {
                            Log.Info("Creating destination folder '" + fileInfo.Destination.FileSpec + "'");
                            System.IO.Directory.CreateDirectory(fileInfo.Destination.FileSpec);
                        }

                    }
                    // A plain file item has no folder item, so its target folder is made here.
                    else if (fileInfo.Action == TransferAction.Upload)
                    {
                        System.IO.Directory.CreateDirectory(Utility.GetParentDirectory(fileInfo.Destination.FileSpec));
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged and the loop goes on with the next item.
                    Log.Error($"Exception: Source: {fileInfo.Source.FileSpec} Destination: {fileInfo.Destination.FileSpec} ", ex);
                }
            }

            Log.Info($"Transferring {filesToTransfer} files ...");
            foreach (JobTransferItem fileInfo in TransferItems)
            {
                try
                {
                    string currentFile = null;

                    if (fileInfo.Action == TransferAction.Upload)
                    {
                        Log.Info($"Copy '{fileInfo.Source.FileSpec}' => '{fileInfo.Destination.FileSpec}'");
                        // Overwrite is on, so an existing target is replaced.
                        System.IO.File.Copy(fileInfo.Source.FileSpec, fileInfo.Destination.FileSpec, true);
                        // Only copies set currentFile; deletes leave it null and are not counted
                        // in progress.
                        currentFile = fileInfo.Source.FileSpec;
                    }

                    if (fileInfo.Action == TransferAction.Download)
                    {
                        Log.Info($"Copy '{fileInfo.Destination.FileSpec}' => '{fileInfo.Source.FileSpec}'");
                        System.IO.File.Copy(fileInfo.Destination.FileSpec, fileInfo.Source.FileSpec, true);
                        currentFile = fileInfo.Destination.FileSpec;
                    }

                    if (fileInfo.Action == TransferAction.DeleteFromSource)
                    {
                        Log.Info("Deleting source file '" + fileInfo.Source.FileSpec + "'");
                        System.IO.File.Delete(fileInfo.Source.FileSpec);
                    }

                    if (fileInfo.Action == TransferAction.DeleteFromDestination)
                    {
                        Log.Info("Deleting destination file '" + fileInfo.Destination.FileSpec + "'");
                        System.IO.File.Delete(fileInfo.Destination.FileSpec);
                    }

                    // if we are moving (not copying) then also delete the source file
                    if (job.JobType == JobType.CopyMove && job.DeleteSourceFileAfterCopy)
                    {
                        if (fileInfo.Action == TransferAction.Upload || fileInfo.Action == TransferAction.Download)
                        {
                            Log.Info("Deleting source after copy: '" + fileInfo.Source.FileSpec + "'");
                            System.IO.File.Delete(fileInfo.Source.FileSpec);
                        }
                    }

                    if (currentFile != null)
                    {
                        jobStatus.JobProgress.Message = "Copying " + currentFile;
                        jobStatus.JobProgress.FilesTransferred++;
                        // Example: 3 of 8 files gives 100 × 0.375 = 37.5, truncated to 37.
                        jobStatus.JobProgress.PercentComplete =
                        (int)(100.0 * (jobStatus.JobProgress.FilesTransferred / (double)jobStatus.JobProgress.TotalFilesToTransfer));
                        volumeStatus.UpdateJobStatus(jobStatus);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception: Source: {fileInfo.Source.FileSpec} Destination: {fileInfo.Destination.FileSpec} ", ex);
                }
            }

            // Set to true even if some items failed and were only logged.
            jobStatus.JobSuccess = true;

            Log.Info($"Transferred {jobStatus.JobProgress.FilesTransferred} of {jobStatus.JobProgress.TotalFilesToTransfer} files");
            volumeStatus.UpdateJobStatus(jobStatus);

            // dismount any connections connected for this job
            DismountConnection(job.Source);
            // Only connectors that VerifyConnectionValid mounted for this job are dismounted;
            // connections already mounted beforehand stay mounted.
            DismountConnection(job.Destination);

            return true;
        }

        /// <summary>
        /// Joins a scan path to the mount path of the side being scanned: the source mount going
        /// forward, the destination mount in reverse. Plain file system paths are returned
        /// unchanged.
        /// </summary>
        string GetSourceFileSpec(string fileSpec)
        {
            string fullName = fileSpec;

            if (reverseDirection)
            {
                if (job.Destination.Type == JobConnectorType.Connection)
                {
                    fullName = Utility.Combine(job.Destination.MountPath, fileSpec);
                }
                else
                {
                    // it's a file system item - already fully qualified
                }
            }
            else
            {
                if (job.Source.Type == JobConnectorType.Connection)
                {
                    fullName = Utility.Combine(job.Source.MountPath, fileSpec);
                }
                else
                {
                    // it's a file system item - already fully qualified
                }
            }

            return fullName;
        }

        /// <summary>
        /// Fills fileInfo from disk. For a missing path, only Exists is set to false and the other
        /// fields keep their defaults. Callers ignore the return value.
        /// </summary>
        bool ScanFileInfo(string fileSpec, JobFileInfo fileInfo)
        {
            System.IO.FileInfo sfi = new System.IO.FileInfo(fileSpec);

            fileInfo.Exists = sfi.Exists;

            if (!sfi.Exists)
            {
                return false;
            }

            fileInfo.LastWriteTime = sfi.LastWriteTime;
            fileInfo.CreationTime = sfi.CreationTime;
            fileInfo.FileLength = sfi.Length;

            return true;
        }

        /// <summary>
        /// Builds the counterpart path of a scanned item. The base is DestinationPath going forward
        /// and SourcePath in reverse, put under the other side's mount path if it is a connection.
        /// The part appended depends on the job: sync strips the scan root; copy or move without
        /// PreserveSourcePathStructure strips the root, or the root's parent for folder scans that
        /// are not contents-only, so the top folder's name is kept. Any other case appends the full
        /// source path with only its drive letter or UNC prefix removed.
        /// </summary>
        string GetRemoteFileSpec(string sourceFileSpec, string rootFileSpec, bool fromDirectory)
        {
            string dpath = (reverseDirection) ? job.SourcePath : job.DestinationPath;

            if (reverseDirection)
            {
                if (job.Source.Type == JobConnectorType.Connection)
                {
                    dpath = Utility.Combine(job.Source.MountPath, dpath);
                }
                else
                {
                    // it's a file system item - already fully qualified
                }
            }
            else
            {
                if (job.Destination.Type == JobConnectorType.Connection)
                {
                    // destination is a connection
                    dpath = Utility.Combine(job.Destination.MountPath, dpath);
                }
                else
                {
                    // it's a file system item - already fully qualified
                }
            }

            string sfile = Utility.StripDriveLetterOrUNC(sourceFileSpec);

            if (job.JobType == JobType.Sync)
            {
                // both items are fully qualified - strip off the root
                if (reverseDirection)
                {
                    sfile = Utility.StripPath(sourceFileSpec, rootFileSpec);
                }
                else
                {
                    sfile = Utility.StripPath(sourceFileSpec, rootFileSpec);
                }
            }
            else if (!job.PreserveSourcePathStructure && job.JobType == JobType.CopyMove)
            {
                if (!job.TransferFolderContentsOnly && fromDirectory)
                {
                    string rootFolder = Utility.GetParentDirectory(rootFileSpec);
                    sfile = Utility.StripPath(sourceFileSpec, rootFolder);
                }
                else
                {
                    // Single files arrive with their own folder as root and fromDirectory false,
                    // so they land directly in the destination path.
                    sfile = Utility.StripPath(sourceFileSpec, rootFileSpec);
                }
            }

            dpath = Utility.Combine(dpath, sfile);

            return dpath;
        }

        /// <summary>
        /// Sends a waiting "dismount" command over IPC to the named connection; a failure is only
        /// logged.
        /// </summary>
        void DismountConnection(JobConnector connector)
        {
            if (connector.MountedForJob)
            {
                // we need to dismount the connector
                Log.Info("Dismounting connection '" + connector.ConnectionName + "'");

                PipeCommand command = new PipeCommand();

                command.Command = "dismount";
                command.Wait = true;

                string response;

                if (!Utility.SendIPCCommand(connector.ConnectionName, command, out response))
                {
                    Log.Info("Failed to dismount '" + connector.ConnectionName + "' error: " + response);
                }
            }
        }

        /// <summary>
        /// File system connectors always pass. A connection is mounted when VolumeStatus does not
        /// report it mounted or when its mount folder is missing, and MountedForJob records that
        /// this job mounted it.
        /// </summary>
        bool VerifyConnectionValid(JobConnector connector)
        {
            bool success = true;

            if (connector.Type == JobConnectorType.Connection)
            {
                bool mustMount = true;

                mustMount = !volumeStatus.IsMounted(connector.ConnectionId);

                if (!mustMount)
                {
                    // Even when VolumeStatus reports the connection as mounted, a missing mount
                    // folder forces a new mount.
                    mustMount = !Directory.Exists(volumeStatus.MountPath);

                    Log.Info($"Verifying mount '{connector.ConnectionName}' {volumeStatus.MountPath} exists: {!mustMount}");
                }

                if (mustMount)
                {
                    Log.Info("Mounting '" + connector.ConnectionName + "'");

                    success = MountConnection(connector.ConnectionName, connector.ConnectionId);

                    if (success)
                    {
                        connector.MountedForJob = true;
                        Log.Info("Mounted volume '" + connector.ConnectionName + "'");
                    }
                    else
                    {
                        // Saved to the database later by Run.
                        jobStatus.JobError = "Connect to " + connector.ConnectionName + " failed";
                        Log.Info(jobStatus.JobError);
                    }
                }

                // Assigned even when mounting failed, but ExecuteJob stops in that case before any
                // path is built.
                connector.MountPath = volumeStatus.MountPath;
            }

            return success;
        }

        /// <summary>
        /// Starts this same executable with --mount and the site name, then polls IsMounted every
        /// 250 ms for up to 60 seconds. Polling stops early if the child process exits. Example: a
        /// child that exits after 2 seconds without mounting ends the wait at about 2 seconds, and
        /// its output is logged.
        /// </summary>
        bool MountConnection(string siteName, string siteId)
        {
            bool success = false;

            Log.Info("Connecting to '" + siteName + "'");

            string procName = Process.GetCurrentProcess().MainModule.FileName;

            // Created before the process starts so an early exit cannot be missed.
            eventProcessExited = new ManualResetEvent(false);

            Process proc = new Process();

            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.FileName = procName;
            proc.StartInfo.ArgumentList.Add("--mount");
            proc.StartInfo.ArgumentList.Add(siteName);
            proc.StartInfo.ArgumentList.Add("--autodriveselect");
            proc.StartInfo.ArgumentList.Add("--nobrowse");
            proc.StartInfo.RedirectStandardOutput = true;
            // Without EnableRaisingEvents the Exited event would not fire and the loop would run
            // until the timeout.
            proc.EnableRaisingEvents = true;
            proc.Exited += Process_Exited;
            proc.Start();

            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool exited = false;

            while (!success && sw.Elapsed.TotalSeconds < 60 && !exited)
            {
                success = volumeStatus.IsMounted(siteId);

                if (!success)
                {
                    // wait for 1/4 seconds for the process to exit
                    exited = eventProcessExited.WaitOne(250);
                }
            }

            if (success)
            {
                Log.Info("Successfully connected to '" + siteName + "'");
                return true;
            }

            if (exited)
            {
                // Standard output was redirected, so it can be read in full here as the failure
                // message.
                proc.WaitForExit();
                string response = proc.StandardOutput.ReadToEnd();
                Log.Info("Failed to connect to '" + siteName + "' error: " + response);
            }

            // When the 60 seconds pass without a mount or an exit, this returns false without
            // reading output.
            return success;
        }

        static void Process_Exited(object ?sender, EventArgs e)
        {
            // the process exited, either good or bad - the IsMounted will let us know
            eventProcessExited.Set();
        }

        /// <summary>
        /// In reverse mode the two sides are swapped, so Source always names the source-tree path
        /// and Destination the destination-tree path, and Upload and Download keep one meaning for
        /// all items.
        /// </summary>
        void AddTransferItem(JobTransferItem item)
        {
            if (reverseDirection)
            {
                item.FromReverseScan = true;
                JobFileInfo temp = item.Source;
                item.Source = item.Destination;
                item.Destination = temp;

                // reverse scanning, check for source present in our destination list
                foreach (JobTransferItem ti in TransferItems)
                {
                    // A reverse item is dropped if an item with the same Source path already
                    // exists, compared ordinally and case-sensitively, so files on both sides
                    // appear once, from the forward scan. Forward items are never deduplicated.
                    if (string.CompareOrdinal(ti.Source.FileSpec, item.Source.FileSpec) == 0)
                    {
                        // we already have this item, don't add again
                        return;
                    }
                }
            }

            TransferItems.Add(item);
        }
        /// <summary>
        /// Recursive scan. A folder adds a CreateFolder item, then one item per file, then, when
        /// IncludeSubDirectories is set, recurses into each subfolder with the same root, so relative
        /// paths stay anchored to the top folder. A missing
        /// path logs a message, adds nothing and returns false.
        /// </summary>
        bool ScanFile(JobSourceFileItem fileInfo, string rootFileSpec)
        {
            if (fileInfo.IsFolder)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(fileInfo.FileSpec);

                if (!dirInfo.Exists)
                {
                    Log.Info("Directory '" + fileInfo.FileSpec + "' does not exist");
                    return false;
                }

                JobTransferItem item = new JobTransferItem();

                JobFileInfo sourceItem = new JobFileInfo();
                item.Action = TransferAction.CreateFolder;
                item.Source = sourceItem;
                sourceItem.FileSpec = fileInfo.FileSpec;
                sourceItem.IsFolder = true;

                JobFileInfo destItem = new JobFileInfo();
                // The folder's counterpart is not checked on disk, because folder items are
                // decided by the CreateFolder path, not by Exists.
                destItem.FileSpec = GetRemoteFileSpec(sourceItem.FileSpec, rootFileSpec, true);
                destItem.IsFolder = true;
                item.Destination = destItem;

                AddTransferItem(item);

                foreach (FileInfo fi in dirInfo.EnumerateFiles())
                {
                    JobTransferItem titem = new JobTransferItem();
                    JobFileInfo tsourceItem = new JobFileInfo();
                    tsourceItem.FileSpec = fi.FullName;
                    tsourceItem.LastWriteTime = fi.LastWriteTime;
                    tsourceItem.CreationTime = fi.CreationTime;
                    tsourceItem.FileLength = fi.Length;
                    tsourceItem.IsFolder = false;
                    tsourceItem.Exists = true;
                    titem.Source = tsourceItem;
                    titem.Destination = new JobFileInfo();
                    titem.Destination.FileSpec = GetRemoteFileSpec(tsourceItem.FileSpec, rootFileSpec, true);

                    // Probes the counterpart so the decision loop knows whether it exists and how
                    // old it is.
                    ScanFileInfo(titem.Destination.FileSpec, titem.Destination);

                    AddTransferItem(titem);
                }

                // Subfolders are scanned only when IncludeSubDirectories is set; the recursive
                // entries always set it, so the whole tree below is then scanned.
                foreach (DirectoryInfo di in fileInfo.IncludeSubDirectories ? dirInfo.EnumerateDirectories() : new DirectoryInfo[0])
                {
                    // add a directory item
                    JobTransferItem titem = new JobTransferItem();
                    JobFileInfo tsourceItem = new JobFileInfo();
                    titem.Action = TransferAction.CreateFolder;
                    titem.Source = tsourceItem;
                    tsourceItem.FileSpec = di.FullName;
                    tsourceItem.IsFolder = true;

                    JobFileInfo tdestItem = new JobFileInfo();
                    tdestItem.FileSpec = GetRemoteFileSpec(di.FullName, rootFileSpec, true);
                    tdestItem.IsFolder = true;
                    titem.Destination = tdestItem;
                    AddTransferItem(titem);

                    JobSourceFileItem sfi = new JobSourceFileItem();
                    sfi.FileSpec = tsourceItem.FileSpec;
                    sfi.IsFolder = true;
                    sfi.IncludeSubDirectories = true;

                    // The original root is passed down so relative paths are built from the top
                    // scanned folder.
                    ScanFile(sfi, rootFileSpec);
                }
            }
            else
            {
                System.IO.FileInfo sfi = new System.IO.FileInfo(fileInfo.FileSpec);

                if (!sfi.Exists)
                {
                    Log.Info("Source File '" + fileInfo.FileSpec + "' doesn't exist");
                    return false;
                }

                JobTransferItem item = new JobTransferItem();
                JobFileInfo sourceItem = new JobFileInfo();
                sourceItem.Exists = true;
                sourceItem.FileSpec = sfi.FullName;
                sourceItem.LastWriteTime = sfi.LastWriteTime;
                sourceItem.CreationTime = sfi.CreationTime;
                sourceItem.FileLength = sfi.Length;
                sourceItem.IsFolder = false;
                item.Source = sourceItem;
                item.Destination = new JobFileInfo();

                // The file's own folder is the root and fromDirectory is false, so the folder name
                // is never kept for a single listed file.
                item.Destination.FileSpec = GetRemoteFileSpec(sourceItem.FileSpec, sfi.DirectoryName, false);

                ScanFileInfo(item.Destination.FileSpec, item.Destination);

                AddTransferItem(item);
            }

            return true;
        }
    }
    #endregion

    /// <summary>
    /// One side of a transfer item. When the path does not exist, Exists is false and the times
    /// stay at DateTime.MinValue.
    /// </summary>
    public class JobFileInfo
    {
        public string FileSpec { get; set; }
        public string ServerFileId { get; set; }
        public string ServerParentFileId { get; set; }
        public bool IsFolder { get; set; }
        public DateTime LastWriteTime { get; set; }
        public DateTime CreationTime { get; set; }
        public long FileLength { get; set; }
        public bool Exists { get; set; }
    }

    public class JobSourceFileItem
    {
        public string FileSpec { get; set; }
        public bool IsFolder { get; set; }
        public bool IncludeSubDirectories { get; set; }
    }

    /// <summary>
    /// -1 marks counts not yet known; ExecuteJob sets them once the actions are decided.
    /// </summary>
    public class JobProgress
    {
        public string Message { get; set; }
        public long TotalBytesToTransfer { get; set; }
        public int FilesTransferred { get; set; } = -1;
        public int TotalFilesToTransfer { get; set; } = -1;
        public int PercentComplete {get; set;} = -1;
    }

    /// <summary>
    /// JobState holds "ready" or "running", the same values as the constants below, which
    /// JobExecute writes as literals.
    /// </summary>
    public class JobStatus
    {
        public const string JobStateReady = "ready";
        public const string JobStateRunning = "running";

        public string JobId { get; set; }
        public string JobName { get; set; }
        public string JobState { get; set; } = string.Empty;
        public bool JobSuccess { get; set; }
        public string JobError { get; set; } = string.Empty;
        public string Metadata { get; set; } = string.Empty;

        public JobProgress JobProgress{ get; set; } = new JobProgress();
    }

    /// <summary>
    /// Source and Destination stay tied to the job's source and destination trees even for
    /// reverse-scan items, which FromReverseScan marks.
    /// </summary>
    public class JobTransferItem
    {
        public JobFileInfo ?Source { get; set; }
        public JobFileInfo ?Destination { get; set; }
        public bool FromReverseScan { get; set; }
        public TransferAction Action { get; set; }
    }
    public class DayEntry
    {
        public string DayName { get; set; }
        public int DayIndex { get; set; }
    }

    public class MonthEntry
    {
        public string MonthName { get; set; }
        public int MonthIndex { get; set; }
    }

    /// <summary>
    /// EveryDays and EveryWeeks default to 1.
    /// </summary>
    public class JobSchedule
    {
        public bool Enable { get; set; }
        public JobScheduleType Type { get; set; }
        public JobScheduleRun Run { get; set; }
        public int EveryDays { get; set; } = 1;
        public DayEntry[] Days { get; set; }
        public MonthEntry[] Months { get; set; }
        public int EveryWeeks { get; set; } = 1;
        public DayEntry[] WeeklyDays { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }
        public JobScheduleMonthlyType MonthlyType { get; set; }
        public WeekdayOn WeekDayModifier { get; set; }
        public DayEntry[] MonthlyDays { get; set; }
        public DayEntry MonthlyDayOfTheWeek { get; set; }
        public DayEntry MonthlyDayOfTheMonth { get; set; }
    }
    /// <summary>
    /// With the default sync options, newer files overwrite older ones and files on one side only
    /// are copied to the other, so nothing is deleted.
    /// </summary>
    public class TransferJob
    {
        public JobType JobType { get; set; }
        public string JobName { get; set; }
        public string Id { get; set; }

        [JsonIgnore]
        public string FileSpec { get; set; }
        /// <summary>
        /// Used only by copy and move jobs; sync uses SourcePath and DestinationPath.
        /// </summary>
        public List<JobSourceFileItem>? SourceFiles { get; set; } = new List<JobSourceFileItem>();
        public JobTransferMode TransferMode { get; set; } = JobTransferMode.CopyIfNewer;

        public DateTime LastRunTime { get; set; }
        public DateTime NextRunTime { get; set; }

        public JobConnector? Source { get; set; } 
        public JobConnector? Destination { get; set; } 

        public string DestinationPath { get; set; }
        public string SourcePath { get; set; }

        /// <summary>
        /// CopyNewerOverOlder uses the one-second tolerance in ExecuteJob.
        /// </summary>
        public SyncOptionsIfExistsBoth SyncIfExistsBoth { get; set; } = SyncOptionsIfExistsBoth.CopyNewerOverOlder;
        public SyncOptionsIfExistsSourceOnly SyncIfExistsSourceOnly { get; set; } = SyncOptionsIfExistsSourceOnly.CopyFromSourceToDest;
        public SyncOptionsIfExistsDestOnly SyncIfExistsDestOnly { get; set; } = SyncOptionsIfExistsDestOnly.CopyFromDestToSource;
        public int ResultCode { get; set; }
        public string ResultMessage {get; set;}
        public bool PreserveSourcePathStructure { get; set; }
        public bool DeleteSourceFileAfterCopy { get; set; }
        public bool TransferFolderContentsOnly { get; set; }
        public JobSchedule Schedule { get; set; }
    }

    /// <summary>
    /// Static fields rather than const, so other code can reassign them at runtime.
    /// </summary>
    public static class Constants
    {
        public static string SiteFolderName = "Sites";
        public static string CacheFolderName = "FileCache";
        public static string LogFolderName = "Logs";
        public static string BackupFolderName = "Backups";
        public static string TransferJobFolderName = "TransferJobs";
        public static string UserParamsFileName = "UserParams.json";
        public static string AppSetupJsonFile = "appsetup.json";        
        public static string AppSetupIniFile =  "appsetup.ini";
        public static string DefaultSettingsFolderName = "defaults";
        public static string RegEntry_WebDriveLocation = @"Software\IxveNex\WebDrive";
    }  
}
