/*
 * Keeps one cached remote file or directory and its local cache copy, and carries reads, writes,
 * truncation, delete, rename and close through to the server by way of connector contexts. A
 * ReaderWriterLockSlim (cacheLock) orders access: readers take the read lock and writers the write
 * lock, and PreAccessCheck runs before access to check or refresh stale content the first time it
 * is used. Each time Modified is set to true, a new change token is stamped. A background download
 * or a final-close upload saves the token it started under, and later work is dropped or put off
 * when the token has moved on. Opens are counted with AddRef/Release. CanProceedWithFinalClose
 * either lets the caller close at once or starts FinalCloseHandler to upload first; DoFinalClose
 * then releases the streams, swaps in a finished background copy, and records or removes the entry
 * in the cache database and the parent listing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// One instance is shared by every open of the same entry; the reference count starts at 1 for
    /// the open that creates it.
    /// </summary>
    public class CacheFile
    {
        /// <summary>
        /// Raised by CheckForStaleFileOnFirstUse when stale files are checked in the background;
        /// SetupEventHandlers routes it, and the other three events, to cacheManager.
        /// </summary>
        public event OnFileValidateHandler? OnFileValidate;
        public event OnFileUpdateInBackgroundHandler? OnFileUpdateInBackground;
        /// <summary>
        /// Both events are raised only from DoFinalClose, through NotifyFileRemoved and
        /// NotifyFileUpdated.
        /// </summary>
        public event OnFileRemovedFromCacheHandler? OnFileRemovedFromCache;
        public event OnFileUpdatedInCacheHandler? OnFileUpdatedInCache;

        /// <summary>
        /// Set from info.Clone() in the constructor, so later changes made here go to this object's
        /// own CacheInfo and not to the argument; asyncCacheInfo is a second clone used only by the
        /// background download.
        /// </summary>
        public CacheInfo CacheInfo { get; }

        private CacheDirectory? directory = null;
        /// <summary>
        /// While true, PreAccessCheck returns at once and does no checking; Rename sets it on the
        /// destination parent while it edits that listing, so the listing is not refreshed halfway
        /// through the edit.
        /// </summary>
        private bool _preventStateChange = false;
        /// <summary>
        /// Set when UploadFileIfModified fails and cleared on success. Any assignment to Modified
        /// also clears it. While it is set, CanProceedWithFinalClose lets the close go ahead, and
        /// FinalCloseHandler leaves Modified set.
        /// </summary>
        private bool _uploadFailed = false;
        private CacheFileStream? fileStream = null;
        /// <summary>
        /// Assigned only for IsGoogleDoc entries, where it holds generated shortcut text; Read
        /// serves those entries from memory instead of from fileStream.
        /// </summary>
        private MemoryStream? localStream = null;
        /// <summary>
        /// Downloads into localCacheFileSpecAsync and fills asyncCacheInfo, apart from the main
        /// copy; DoFinalClose renames that file over the main cache file once it is valid. Assigned
        /// only for ordinary files.
        /// </summary>
        private CacheFileStream fileStreamAsync;
        private CacheInfo asyncCacheInfo;
        private LoggerInstance Log;
        /// <summary>
        /// myLock covers short updates of flags and tokens; cacheLock covers the file contents and
        /// is also passed to CacheDirectory. Recursion is allowed because, for example, Rename
        /// holds the write lock and then calls Download, which takes the read lock on the same
        /// thread.
        /// </summary>
        private readonly object myLock = new object();
        private ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Null until CanProceedWithFinalClose starts the upload task.
        /// </summary>
        private Task<bool> _taskFinalClose;
        /// <summary>
        /// Parent directory entry; its listing is updated after downloads, uploads, deletes and
        /// renames.
        /// </summary>
        private CacheFile _parentDirectory;

        private CacheValidate validate;
        private bool _validatedFile = false;
        /// <summary>
        /// Gets a fresh value each time Modified is set to true; the two fields below save its
        /// value when a close upload or a background download starts, so either can tell whether
        /// the file was written afterwards.
        /// </summary>
        private string changeToken;
        private string tokenForFinalCloseHandler;
        private string tokenForBackgroundUpdate;

        /// <summary>
        /// Counts the opens that share this instance; IsFinalInstance reports true when it is 1.
        /// </summary>
        private int _refCounter = 1;
        public CacheFileParams CacheParams;
        /// <summary>
        /// fileUpdateInterrupt controls background downloads: DownloadUpdate starts on it, and
        /// fileStreamAsync is given it. fileUploadInterrupt controls the close upload: it is
        /// started in CanProceedWithFinalClose, waited on in AcquireWriteLock, and completed in
        /// FinalCloseHandler.
        /// </summary>
        private FileTransferInterrupt fileUpdateInterrupt = new FileTransferInterrupt();
        private FileTransferInterrupt fileUploadInterrupt = new FileTransferInterrupt();

        /// <summary>
        /// Reflects CacheInfo.SyncNeeded, the flag for unsent local changes. Setting it to true
        /// also stamps the modification time and a new change token.
        /// </summary>
        public bool Modified
        {
            get
            {
                return CacheInfo.SyncNeeded;
            }
            set
            {
                // The flag and the token change together under myLock, so DownloadUpdate and the
                // swap in DoFinalClose, which read them under the same lock, never see one without
                // the other.
                lock (myLock)
                {
                    CacheInfo.SyncNeeded = value;
                    // Any assignment clears the failed-upload mark, so a write that follows a
                    // failed upload gets a new upload attempt at the next close.
                    _uploadFailed = false;
                    if (value)
                    {
                        CacheInfo.FileInfo.LastModifiedTime = Utility.GetCurrentTime();
                        // A new token makes older saved tokens stale. For example, DownloadUpdate
                        // saves token A, a Write then sets Modified and the token becomes B, and
                        // DoFinalClose sees A ≠ B and throws the background copy away.
                        changeToken = Utility.GetChangeToken();
                    }
                }
                if (value)
                {
                    AcquireForModify();
                }
            }
        }

        /// <summary>
        /// Set by Delete. DoFinalClose then removes the cache file, the database row and, unless
        /// DeleteCacheFileOnly is set, the entry in the parent listing.
        /// </summary>
        public bool DeleteOnClose
        {
            get;
            set;
        }

        /// <summary>
        /// When true, DoFinalClose leaves the parent listing entry in place. Rename uses this when
        /// it replaces a destination whose name the renamed file takes over.
        /// </summary>
        public bool DeleteCacheFileOnly
        {
            get;
            set;
        }

        /// <summary>
        /// When true, or when caching is turned off, DoFinalClose hands the entry to
        /// cacheManager.FlushClosedFile instead of recording it as updated.
        /// </summary>
        public bool FlushFromCacheOnClose
        {
            get;
            set;
        }

        private CacheManager cacheManager { get; }

        /// <summary>
        /// True only for IsGoogleDoc entries, the one place localStream is assigned.
        /// </summary>
        public Boolean UsingLocalStream
        {
            get { return localStream != null; }
        }

        private String localCacheFileSpec;
        private String localCacheFileSpecAsync;

        /// <summary>
        /// Null until CanProceedWithFinalClose has started FinalCloseHandler.
        /// </summary>
        public Task<bool> GetFinalCloseTask()
        {
            return _taskFinalClose;
        }

        public CacheFile GetParentDirectory()
        {
            return _parentDirectory;
        }

        public string FileSpec
        {
            get { return CacheInfo.FileSpec; }
        }

        public bool IsDirectory
        {
            get { return CacheInfo.FileInfo.IsDirectory; }
        }

        public bool IsFile
        {
            get { return !CacheInfo.FileInfo.IsDirectory; }
        }

        /// <summary>
        /// Local-only entries never go to the server: no server delete, no upload, no staleness
        /// check, and no server rename. Rename updates this value when a file moves into or out of
        /// the local-only rule.
        /// </summary>
        public bool IsLocalOnly
        {
            get;
            set;
        }

        public SiteParams SiteParams { get; set; }
        /// <summary>
        /// Metadata changes still to be sent. FinalCloseHandler sends them with FileSetInfo after
        /// any upload, and a successful upload clears the flag too.
        /// </summary>
        public bool MetadataDirty { get; set; }

        /// <summary>
        /// Sets up the cache paths, works out local-only status, and picks the directory or file
        /// settings and streams. It finishes by creating the validator and wiring the events.
        /// </summary>
        public CacheFile(CacheManager manager, 
            bool addedToCache, 
            CacheInfo info, 
            CacheManager.OpenOptions openOptions,
            SiteParams siteParams,
            CacheFile? parentDirectory = null)
        {
            cacheManager = manager;
            Log = cacheManager.GetLoggerInstance();

            CacheInfo = info.Clone();
            _parentDirectory = parentDirectory;
            SiteParams = siteParams;

            // Two separate local paths: the main cache copy, and (second argument true) the
            // background copy that DownloadUpdate writes to.
            localCacheFileSpec = cacheManager.GetCacheFileSpec(CacheInfo);
            localCacheFileSpecAsync = cacheManager.GetCacheFileSpec(CacheInfo, true);

            // The background info starts as Invalid, so DoFinalClose swaps nothing in unless a
            // background download has completed and made it valid.
            asyncCacheInfo = CacheInfo.Clone();
            asyncCacheInfo.SetState(CacheInfo.ContentState.Invalid);

            // True when a local cache file already exists; otherwise, unless the file is being
            // created, the content is marked invalid so the first access downloads it.
            bool localStreamLoaded = false;
            // only download if file does not exist (ie it's not being created)
            if (Utility.GetFileLength(localCacheFileSpec, out long fileLength))
            {
                CacheInfo.FileLengthWhenOpened = fileLength;
                localStreamLoaded = true;
            }

            // IsGoogleDoc entries count as local only because their content is a generated
            // shortcut, not server bytes.
            IsLocalOnly = cacheManager.IsFileNameLocalOnly(CacheInfo.FileSpec, IsDirectory) || CacheInfo.FileInfo.IsGoogleDoc;

            if (!localStreamLoaded && !openOptions.HasFlag(CacheManager.OpenOptions.CreatingFile))
            {
                Invalidate();
            }

            if (IsDirectory)
            {
                // The directory shares this object's cacheLock, so listing work and this entry's
                // locking go through the same lock.
                directory = new CacheDirectory(localCacheFileSpec, CacheInfo, cacheManager.ConnectorManager, Log, cacheLock, IsLocalOnly);
                this.CacheParams = SiteParams.CacheParams.Directory;
            }
            else
            {
                this.CacheParams = SiteParams.CacheParams.File;
                if (this.CacheInfo.FileInfo.IsGoogleDoc)
                {
                    // The shortcut text is built from the file URL (an empty string when it is
                    // null) and the MIME type, and served as UTF-8 bytes from memory. fileStream
                    // stays null for these entries.
                    var shortcut = GoogleDocs.GetShortcutFileData(CacheInfo.FileInfo.Metadata.FileUrl ?? "", CacheInfo.FileInfo.Metadata.MimeType);
                    localStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(shortcut));
                }
                else
                {
                    fileStream = new CacheFileStream(manager.ConnectorManager, CacheInfo, localCacheFileSpec, Log);
                    fileStream.StreamName = "main";
                    // When the main stream finishes a download, OnFileDownloaded writes the new
                    // details to the database and the parent listing.
                    fileStream.OnFileDownloaded += new CacheFileStream.OnFileDownloadedHandler(OnFileDownloaded);

                    fileStreamAsync = new CacheFileStream(cacheManager.ConnectorManager, asyncCacheInfo, localCacheFileSpecAsync, Log);
                    fileStreamAsync.StreamName = "background";
                    // The background stream shares fileUpdateInterrupt, the same object
                    // DownloadUpdate starts its transfer on.
                    fileStreamAsync.TransferInterrupt = fileUpdateInterrupt;
                }
            }

            validate = new CacheValidate(this.SiteParams, Log);
            SetupEventHandlers();
        }

        /// <summary>
        /// Marks the content invalid, so the next stream or directory access fetches it again
        /// instead of using the cached copy.
        /// </summary>
        public void Invalidate()
        {
            CacheInfo.Invalidate();
        }

        public void SetPreventStateChange(bool prevent)
        {
            lock (myLock)
            {
                _preventStateChange = prevent;
            }
        }

        /// <summary>
        /// Called once from the constructor. Each further call would add another subscription, and
        /// every event would then reach cacheManager more than once.
        /// </summary>
        public void SetupEventHandlers()
        {
            this.OnFileValidate += new OnFileValidateHandler(cacheManager.OnFileValidateHandler);
            if (IsDirectory)
            {
                directory.OnAddFilesToListing += new OnAddFilesToListingHandler(cacheManager.OnAddFilesToListing);
            }

            this.OnFileUpdateInBackground += new OnFileUpdateInBackgroundHandler(cacheManager.OnFileUpdateInBackground);

            OnFileRemovedFromCache += new OnFileRemovedFromCacheHandler(cacheManager.OnFileRemovedFromCacheHandler);
            OnFileUpdatedInCache += new OnFileUpdatedInCacheHandler(cacheManager.OnFileUpdatedInCacheHandler);
        }

        public void SetParentDirectory(CacheFile parentDirectory)
        {
            _parentDirectory = parentDirectory;
        }

        /// <summary>
        /// Returns the main cache stream, which is null for directories and for IsGoogleDoc
        /// entries.
        /// </summary>
        public CacheFileStream GetFileStream(bool async = false)
        {
            return fileStream;
        }

        /// <summary>
        /// First waits for any final-close upload to finish. It then enters and leaves the write
        /// lock at once: this blocks until current readers and writers have left, but holds nothing
        /// afterwards.
        /// </summary>
        public void AcquireWriteLock()
        {
            Log.Info("Waiting for any transfers to complete for '" + this.CacheInfo.FileSpec + "'");
            fileUploadInterrupt.Wait();

            Log.Info("Acquiring write lock for '" + this.CacheInfo.FileSpec + "'");
            cacheLock.EnterWriteLock();
            cacheLock.ExitWriteLock();
        }

        public void AcquireForModify()
        {
        }

        /// <summary>
        /// Returns false only when the server delete fails. In that case nothing is marked, and the
        /// finally block still releases the write lock.
        /// </summary>
        public bool Delete(bool deleteOnServer, bool deleteCacheFileOnly = false)
        {
            Log.Info($"Deleting cache file '{CacheInfo.FileSpec}' deleteOnServer: {deleteOnServer} IsLocal: {IsLocalOnly}");
            AcquireForModify();
            cacheLock.EnterWriteLock();

            try
            {
                // if file was never uploaded dont bother sending delete to server
                if (deleteOnServer &&
                    this.CacheInfo.NeverUploaded && this.CacheInfo.SyncNeeded)
                {
                    // A file that was never uploaded and still has unsent changes has no server
                    // copy, so the server call is skipped and only local cleanup happens.
                    Log.Info("File was never uploaded, ignore delete on server for '" + this.CacheInfo.FileSpec + "'");
                    deleteOnServer = false;
                }

                if (deleteOnServer && !IsLocalOnly)
                {
                    bool result = false;
                    using (var ctx = new Connectors.ConnectorContext(cacheManager.ConnectorManager))
                    {
                        var c = ctx.Connector;
                        // Copies this entry's spec and details into the connector's
                        // RemoteFileInfo, which the delete call acts on.
                        Connectors.ConnectorUtils.FileInfoToConnectorInfo(this.CacheInfo.FileSpec, this.CacheInfo.FileInfo, ref c.RemoteFileInfo);
                        if (IsDirectory)
                        {
                            result = c.DirectoryDelete();
                        }
                        else
                        {
                            result = c.FileDelete();
                        }
                    }

                    if (!result)
                    {
                        return false;
                    }
                }

                // The local removal waits until DoFinalClose. Clearing Modified drops any pending
                // upload, since the file is going away.
                DeleteOnClose = true;
                DeleteCacheFileOnly = deleteCacheFileOnly;
                Modified = false;
            }
            finally
            {
                Log.Debug("Exiting write lock for delete");
                cacheLock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Opens a connector context just for the check and asks the validator whether the server
        /// copy differs from the cached one, using this entry's file or directory settings.
        /// </summary>
        public bool IsCachedFileStale()
        {
            bool cachedFileIsStale;
            using (var ctx = new Connectors.ConnectorContext(cacheManager.ConnectorManager))
            {
                cachedFileIsStale = validate.IsStale(CacheInfo, ctx.Connector, CacheParams);
            }

            return cachedFileIsStale;
        }

        public void SetStale()
        {
            CacheInfo.SetStateFlags(CacheInfo.ContentState.Stale);
        }

        /// <summary>
        /// The upgradeable read lock lets plain readers carry on but lets only one upgradeable
        /// holder in at a time. Pending local changes or a pending delete mean the file is reported
        /// as not stale.
        /// </summary>
        public bool CheckForStaleFileFromAsync()
        {
            bool stale = false;
            cacheLock.EnterUpgradeableReadLock();
            try
            {
                if (Modified || DeleteOnClose)
                {
                    return false;
                }

                stale = CheckForStaleFileSync();
            }
            finally
            {
                cacheLock.ExitUpgradeableReadLock();
            }
            return stale;
        }

        /// <summary>
        /// Marks the content stale when the server copy has changed but downloads nothing; the
        /// caller decides when to refresh. Modified, local-only and delete-pending entries always
        /// count as not stale.
        /// </summary>
        public bool CheckForStaleFileSync()
        {
            bool stale = false;

            if (Modified || IsLocalOnly || DeleteOnClose)
            {
                return false;
            }

            if (IsCachedFileStale())
            {
                stale = true;
                SetStale();
            }

            return stale;
        }

        /// <summary>
        /// Only raises the event with the file spec; the handler wired to cacheManager does the
        /// work.
        /// </summary>
        public void UpdateFileInBackground()
        {
            if (this.OnFileUpdateInBackground != null)
            {
                var args = new FileUpdateEventArgs();
                args.FileSpec = CacheInfo.FileSpec;

                OnFileUpdateInBackground(this, args);
            }
        }

        /// <summary>
        /// The guards run in order: unsent changes win over the server, caching turned off forces a
        /// fresh fetch, and invalid content, validation turned off, or local-only status end the
        /// check.
        /// </summary>
        private void CheckForStaleFileOnFirstUse()
        {
            bool updateStale = true;

            if (CacheInfo.SyncNeeded || Modified)
            {
                return;
            }

            // With caching turned off, the content is invalidated on each first use, so every open
            // fetches it again.
            if (!CacheParams.Enable)
            {
                Log.Info("Caching disabled, invalidating cache file on first use '" + CacheInfo.FileSpec + "'");
                Invalidate();
                return;
            }

            if (!CacheInfo.IsValid)
            {
                return;
            }

            if (!CacheParams.AnyValidationEnabled)
            {
                return;
            }

            if (IsLocalOnly)
            {
                return;
            }

            // Here isStale means "ask the server". It is cleared when the content is already
            // marked stale, and when the server change list is on and IsSharedWithMe is anything
            // other than true, because that list reports such changes.
            bool isStale = true;

            if (CacheInfo.IsStale)
            {
                isStale = false;
            }

            // if server side change list enabled and the file is shared, rely on server changelist for change detection
            if (SiteParams.CacheParams.ServerChangeListEnable && (CacheInfo.FileInfo.IsSharedWithMe != true) )
            {
                isStale = false;
            }

            if (isStale)
            {
                int secsSinceLastValidation;
                // Throttle under myLock. For example, with ValidateIntervalInSeconds of 60 and the
                // last check 45 s ago, the method returns; at 75 s it records a new check time
                // before the slow server call, so a concurrent caller sees 0 s and returns.
                lock (myLock)
                {
                    // drop out if we validated this cached file too recently
                    secsSinceLastValidation = CacheInfo.SecondsSinceLastValidation();
                    if (secsSinceLastValidation < CacheParams.ValidateIntervalInSeconds)
                    {
                        return;
                    }
                    CacheInfo.UpdateLastValidateTime();
                }

                Log.Info($"Check for stale file '{CacheInfo.FileSpec}' Last validated {secsSinceLastValidation} seconds ago");

                // In background mode the event is raised, and updateStale is cleared so this call
                // does not also start an update; otherwise the check runs here and may mark the
                // content stale.
                if (CacheParams.UpdateStaleFilesInBackground
                    && OnFileValidate != null)
                {
                    var args = new ValidateEventArgs();
                    args.FileSpec = CacheInfo.FileSpec;

                    this.OnFileValidate(this, args);

                    updateStale = false;
                }
                else
                {
                    CheckForStaleFileSync();
                }
            }

            // update the cached file now if it is stale
            if (CacheInfo.IsStale && updateStale)
            {
                // Content marked stale is refreshed either by the background event or by
                // invalidating it and saving the details at once, so the next stream access
                // downloads fresh content.
                if (CacheParams.UpdateStaleFilesInBackground)
                {
                    UpdateFileInBackground();
                }
                else
                {
                    Invalidate();

                    UpdateFileChanges(CacheInfo);
                }
            }
        }

        /// <summary>
        /// Runs before each access. Invalid content is fetched right away for directories, or left
        /// for the stream's own download for files. Valid content goes through the staleness check:
        /// once per instance for files, and on every access for directories, which the check
        /// interval throttles.
        /// </summary>
        private void PreAccessCheck()
        {
            bool needFirstTimeCheck = false;
            lock (myLock)
            {
                if (_preventStateChange)
                {
                    return;
                }
            }

            if (!CacheInfo.IsValid)
            {
                if (IsDirectory)
                {
                    directory.EnsureFileIsValid();
                    return;
                }
                // An invalid file will be downloaded whole, so it counts as checked and the
                // staleness check is skipped for the life of this instance.
                _validatedFile = true;
            }
            else
            {
                lock (myLock)
                {
                    if (IsFile)
                    {
                        if (_validatedFile == false)
                        {
                            needFirstTimeCheck = true;
                            _validatedFile = true;
                        }
                    }
                    else
                        if (IsDirectory)
                    {
                        needFirstTimeCheck = true;
                    }
                }
            }

            if (needFirstTimeCheck)
            {
                CheckForStaleFileOnFirstUse();
            }
        }

        /// <summary>
        /// Runs the pre-access checks under the read lock without reading or downloading anything.
        /// </summary>
        public bool DoValidationCheck()
        {
            bool fileBusy = false;

            cacheLock.EnterReadLock();
            try
            {
                PreAccessCheck();
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

            return fileBusy;
        }

        /// <summary>
        /// Runs the pre-access checks, then has the main stream make sure the whole local copy is
        /// present. Rename calls this before a file becomes local only.
        /// </summary>
        public bool Download()
        {
            bool result = false;

            cacheLock.EnterReadLock();
            try
            {
                PreAccessCheck();
                result = GetFileStream().EnsureFileIsValid(true, true);
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Fetches a fresh copy into the background location while readers keep the main copy. It
        /// returns false when the file has unsent changes or the download fails, and true when it
        /// succeeds or when no transfer could start.
        /// </summary>
        public bool DownloadUpdate()
        {
            bool result = false;
            bool success = true;

            cacheLock.EnterUpgradeableReadLock();

            try
            {
                // Saved before the Modified check. DoFinalClose compares it with the current token
                // to decide whether this download may replace the main copy.
                tokenForBackgroundUpdate = changeToken;

                lock (myLock)
                {
                    if (Modified)
                    {
                        return false;
                    }

                    if (fileUpdateInterrupt.StartTransfer())
                    {
                        // The background info is reset first, so a download that stops partway is
                        // never swapped in by DoFinalClose.
                        asyncCacheInfo.SetState(CacheInfo.ContentState.Invalid);
                        result = true;
                        Log.Info(String.Format("Downloading update for '{0}'", CacheInfo.FileSpec));
                    }
                }

                if (result == true)
                {
                    // The download runs outside myLock, so setting Modified is not held up by it.
                    // The upgradeable read lock still keeps Write and SetEndOfFile waiting until
                    // it finishes.
                    var now = DateTime.Now;
                    if (IsFile)
                    {
                        success = fileStreamAsync.DownloadFile();
                    }
                    else
                    {
                        success = GetDirectory().DownloadDirectoryAsync(cacheManager.ConnectorManager, asyncCacheInfo);
                    }

                    var delta = DateTime.Now - now;

                    Log.Info($"Update complete for '{CacheInfo.FileSpec}' took: {delta.TotalSeconds} sec");

                    lock (myLock)
                    {
                        // Marks the transfer as done under myLock, so a later DownloadUpdate can
                        // start another one.
                        fileUpdateInterrupt.TransferInProgress = false;
                    }
                }
            }
            finally
            {
                cacheLock.ExitUpgradeableReadLock();
            }

            return success;
        }

        /// <summary>
        /// Runs the pre-access checks first, so the listing is valid or refreshed before the caller
        /// uses it. Returns null for files.
        /// </summary>
        public CacheDirectory GetDirectory()
        {
            PreAccessCheck();
            return directory;
        }

        /// <summary>
        /// Opens an enumeration with "*" and reports empty when the first ReadItem returns null.
        /// When the enumeration cannot be opened, the directory counts as not empty.
        /// </summary>
        public bool IsDirectoryEmpty()
        {
            bool isEmpty = false;

            ICacheEnumerationContext dir;
            if (GetDirectory().EnumerationOpen("*", out dir))
            {
                if (dir.ReadItem() == null)
                {
                    isEmpty = true;
                }
                dir.Dispose();
            }

            return isEmpty;
        }

        public Boolean Read(byte[] array, long offset, int BytesToRead, out int BytesRead)
        {
            bool success = false;

            cacheLock.EnterReadLock();

            try
            {
                PreAccessCheck();
                // Stream.Read may return fewer bytes than asked, so the loop keeps reading until
                // the request is met or 0 marks the end. For example, a 100-byte shortcut read at
                // offset 90 for 50 bytes gives BytesRead 10 and success true.
                if (UsingLocalStream)
                {
                    localStream.Seek(offset, SeekOrigin.Begin);
                    BytesRead = 0;

                    while (BytesToRead > 0)
                    {
                        int bytesRead = localStream.Read(array, BytesRead, BytesToRead);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        BytesRead += bytesRead;
                        BytesToRead -= bytesRead;
                    }

                    success = true;
                }
                else
                {
                    success = GetFileStream().Read(array, offset, BytesToRead, out BytesRead);
                }
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

            return success;
        }

        /// <summary>
        /// Takes the length from the main stream (left unchanged if that call fails) and stamps the
        /// current time as the modification time.
        /// </summary>
        void UpdateFileInfo()
        {
            if (GetFileStream().GetFileLength(out long len))
            {
                CacheInfo.FileInfo.FileLength = len;
            }
            CacheInfo.FileInfo.LastModifiedTime = Utility.GetCurrentTime();
        }

        public bool Write(byte[] array, long offset, int length)
        {
            bool result = false;

            cacheLock.EnterWriteLock();

            try
            {
                // The read-only check comes before Modified is set, so a refused write does not
                // mark the file dirty or change the token.
                if (CacheInfo.FileInfo.IsReadOnly || this.SiteParams.DriveReadOnly)
                {
                    return false;
                }

                // Modified is set before PreAccessCheck. With SyncNeeded true, the first-use check
                // returns at once, so server content can never replace the data being written.
                Modified = true;
                PreAccessCheck();

                result = GetFileStream().Write(array, offset, length); 
                if (result)
                {
                    UpdateFileInfo();
                }
            }
            finally
            {
                cacheLock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Truncating to zero bytes; SetEndOfFile treats offset 0 as a new, empty file.
        /// </summary>
        public bool Overwrite()
        {
            return SetEndOfFile(0);
        }

        public bool SetEndOfFile(long offset)
        {
            bool result = false;

            cacheLock.EnterWriteLock();

            try
            {
                if (CacheInfo.FileInfo.IsReadOnly || this.SiteParams.DriveReadOnly)
                {
                    Log.Verbose("Modifying file (SetEndOfFile) for '" + CacheInfo.FileSpec + "' not allowed, file or drive is read only");
                    return false;
                }

                Modified = true;
                // Offset 0 marks the content complete, so nothing is downloaded for a file being
                // emptied. Any other offset runs the usual checks on the existing content first.
                if (offset == 0)
                {
                    // we are overwriting, create a new, empty file
                    CacheInfo.SetState(CacheInfo.ContentState.Complete);
                }
                else
                {
                    PreAccessCheck();
                }

                result = GetFileStream().SetEndOfFile(offset);
                UpdateFileInfo();
            }
            finally
            {
                cacheLock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Reads the counter without synchronization; true when only the open that created the
        /// instance remains.
        /// </summary>
        public bool IsFinalInstance()
        {
            return _refCounter == 1;
        }

        /// <summary>
        /// True means the caller may close at once. False means an upload task has been started,
        /// and that task calls cacheManager.FileClose itself when it finishes.
        /// </summary>
        public bool CanProceedWithFinalClose()
        {
            if (DeleteOnClose || IsLocalOnly)
            {
                return true;
            }
            if (!Modified && !MetadataDirty)
            {
                return true;
            }
            if (_uploadFailed)
            {
                Log.Info("File upload failed, proceed with close for file '" + CacheInfo.FileSpec + "'");
                return true;
            }

            Log.Verbose($"CanProceedWithFinalClose '{CacheInfo.FileSpec}' Modified: {Modified} MetaDataDirty: {MetadataDirty} spawn FinalCloseHandler");

            // Starting the upload transfer makes AcquireWriteLock wait for it. The saved token
            // lets the handler see whether the file was written again before it ran.
            fileUploadInterrupt.StartTransfer();
            tokenForFinalCloseHandler = changeToken;
            _taskFinalClose = Task.Factory.StartNew(() => FinalCloseHandler(), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return false;
        }

        /// <summary>
        /// Called by the main stream after a download: records the check time, then saves the new
        /// details to the database and the parent listing; on Windows it also reports a change in
        /// the directory.
        /// </summary>
        void OnFileDownloaded(CacheInfo info)
        {
            CacheInfo.UpdateLastValidateTime();
            UpdateFileChanges(info);

            if (Utility.IsWindows())
            {
                cacheManager.OnNotifyChangeDirectory(info.FileSpec);
            }
        }

        /// <summary>
        /// For directories, the length is taken from the local listing file. Every entry is saved
        /// to the cache database, and files also update their entry in the parent's listing.
        /// </summary>
        void UpdateFileChanges(CacheInfo info)
        {
            if (IsDirectory)
            {
                if (Utility.GetFileLength(localCacheFileSpec, out long len))
                {
                    info.FileInfo.FileLength = len;
                }
            }

            cacheManager.CacheDatabase.FileUpdate(info);

            if (IsFile && (_parentDirectory != null))
            {
                _parentDirectory.GetDirectory().FileUpdate(info.FileInfo, null);
            }
        }

        /// <summary>
        /// With onlyIfInvalid set, an existing valid last-used time is kept and only a missing or
        /// invalid one is replaced.
        /// </summary>
        public void UpdateLastUsedTime(bool onlyIfInvalid = false)
        {
            bool okToUpdate = true;
            if (onlyIfInvalid)
            {
                okToUpdate = Utility.TimeIsInvalid(CacheInfo.LastUsedTime);
            }

            if (okToUpdate)
            {
                CacheInfo.LastUsedTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Releases the streams, swaps in a finished background copy, then deletes or records the
        /// entry, and finally disposes cacheLock, so the instance must not be used after this.
        /// </summary>
        public void DoFinalClose()
        {
            Log.Debug($"DoFinalClose('{CacheInfo.FileSpec}')");

            UpdateLastUsedTime();
            // Records the local length at close, matching FileLengthWhenOpened, which the
            // constructor set.
            if (Utility.GetFileLength(localCacheFileSpec, out long localFileLength))
            {
                CacheInfo.FileLengthWhenClosed = localFileLength;
            }

            if (UsingLocalStream)
            {
                if (localStream != null)
                {
                    localStream.Dispose();
                }
            }

            if (fileStream != null)
            {
                fileStream.CloseLocalCacheFile();
            }

            if (IsDirectory)
            {
                directory.AbortDownloadAndWait();
                directory.Dispose();
            }

            // The swap runs under myLock, so Modified cannot change the token between the
            // comparison and the rename.
            if (IsFile && fileStreamAsync != null)
            {
                lock (myLock)
                {
                    if (asyncCacheInfo.IsValid)
                    {
                        fileStreamAsync.CloseLocalCacheFile();
                        Log.Info(String.Format("Background update complete for '{0}'", CacheInfo.FileSpec));

                        // was the version we just updated based on the same changed token?
                        if (tokenForBackgroundUpdate == changeToken)
                        {
                            // The background copy replaces the main file only when no write
                            // happened after it started. For example, token A at download and A at
                            // close leads to rename and copied details; A then B means it is
                            // thrown away.
                            Utility.FileRename(localCacheFileSpecAsync, localCacheFileSpec);
                            CacheInfo.FileInfo.FileLength = asyncCacheInfo.FileInfo.FileLength;
                            CacheInfo.FileInfo.LastModifiedTime = asyncCacheInfo.FileInfo.LastModifiedTime;
                            CacheInfo.ServerModTimeWhenCached = asyncCacheInfo.ServerModTimeWhenCached;
                            CacheInfo.SetState(CacheInfo.ContentState.Complete);
                        }
                        else
                        {
                            Log.Info("File was modified after update was downloaded, discarding update");
                        }
                    }
                    // The background stream is closed and its file deleted in every case, whether
                    // or not it was swapped in.
                    fileStreamAsync.CloseLocalCacheFile();
                    Utility.FileDelete(localCacheFileSpecAsync);
                }
            }

            if (DeleteOnClose)
            {
                Log.Debug("Delete on close set for " + CacheInfo.FileSpec);

                // Only the main cache path is deleted here; the background file was already
                // handled above.
                DeleteCacheFiles();

                cacheManager.CacheDatabase.FileDelete(CacheInfo);
                
                // With DeleteCacheFileOnly, the parent listing keeps its entry, because Rename's
                // renamed file takes over that name.
                if ((_parentDirectory != null) && !DeleteCacheFileOnly)
                {
                    _parentDirectory.GetDirectory().FileDelete(CacheInfo.FileInfo.FileName);
                }

                NotifyFileRemoved(CacheInfo);
            }
            else
            {
                // Caching turned off for this kind of entry is treated like an explicit flush
                // request.
                if (FlushFromCacheOnClose || !CacheParams.Enable)
                {
                    Log.Info("Flushing file '" + CacheInfo.FileSpec + "' from cache on final close");
                    NotifyFileUpdated(CacheInfo, true);
                    cacheManager.FlushClosedFile(CacheInfo);
                }
                else
                {
                    // doing final close of file, notify that we are done so that link is available in directory listing
                    UpdateFileChanges(CacheInfo);
                    MetadataDirty = false;
                    NotifyFileUpdated(CacheInfo);
                }
            }

            // The lock is disposed last, after all other cleanup; CacheDirectory was given the
            // same lock.
            if (cacheLock != null)
            {
                cacheLock.Dispose();
            }
        }

        public int RefCounter()
        {
            return _refCounter;
        }

        /// <summary>
        /// Both counter updates are atomic, but Release does not close anything; callers check
        /// IsFinalInstance or RefCounter.
        /// </summary>
        public int AddRef()
        {
            return Interlocked.Increment(ref _refCounter);
        }

        public void Release()
        {
            Interlocked.Decrement(ref _refCounter);
        }
        
        void DeleteCacheFiles()
        {
            // Works out the main cache path again from CacheInfo, so after a rename it uses the
            // new spec.
            Utility.FileDelete(cacheManager.GetCacheFileSpec(CacheInfo));
        }

        /// <summary>
        /// Directories only clear Modified and report false. Files upload only when Modified is set
        /// and they are not local only. A successful upload clears the dirty flags and updates the
        /// parent listing.
        /// </summary>
        bool UploadFileIfModified()
        {
            bool success = false;
            bool createdNewFile = false;
            if (IsDirectory)
            {
                Modified = false;
                return false;
            }

            if (!Modified || IsLocalOnly)
            {
                return false;
            }

            using (var ctx = new Connectors.ConnectorContext(cacheManager.ConnectorManager))
            {
                var c = ctx.Connector;
                CacheInfo.SetupConnector(c);

                // The local file is opened and flushed so the connector uploads every byte written
                // so far, using both the stream and the path.
                GetFileStream().OpenLocalCacheFile();

                GetFileStream().Flush();
                c.LocalFileStream = GetFileStream().GetStream();
                c.LocalFile = localCacheFileSpec;
                if (c.FileUpload(cacheManager.GetCacheFileSpec(CacheInfo)))
                {
                    _uploadFailed = false;
                    success = true;
                    Modified = false;
                    // The server's file id and modification time are kept; a new file gets its id
                    // here, and later metadata calls and the parent listing depend on it.
                    CacheInfo.FileInfo.ServerFileId = c.RemoteFileInfo.ServerFileId;

                    CacheInfo.ServerModTimeWhenCached = c.RemoteFileInfo.LastModifiedTime;

                    createdNewFile = true;
                    MetadataDirty = false;
                }
                else
                {
                    _uploadFailed = true;
                }

                // The stream is closed before the backup so the copy can read the file, then
                // opened again so this instance stays usable.
                GetFileStream().CloseLocalCacheFile();

                if (_uploadFailed && cacheManager.UserParams.BackupFailedTransfers)
                {
                    BackupFile();
                }
                GetFileStream().OpenLocalCacheFile();
            }

            if (createdNewFile && (_parentDirectory != null))
            {
                _parentDirectory.GetDirectory().FileUpdate(CacheInfo.FileInfo, null);
            }

            return success;
        }

        private void BackupFile()
        {
            try
            {
                // The backup path is BackupFolder/SiteName/FileSpec. The folders are created as
                // needed, an existing copy is overwritten, and errors are logged, not thrown.
                var backupFolder = Utility.Combine(cacheManager.UserParams.BackupFolder, this.SiteParams.SiteName, FileSpec);
                Log.Info($"Backing up file '{FileSpec}' to '{backupFolder}'");
                Directory.CreateDirectory(Path.GetDirectoryName(backupFolder));
                File.Copy(localCacheFileSpec, backupFolder, true);
            }
            catch (Exception ex)
            {
                Log.Error("Error backing up file " + FileSpec, ex);
            }
        }

        void TestDelay(int delay, String message)
        {
            Log.Info("*** Begin wait: " + message + " File: " + FileSpec);
            Thread.Sleep(delay);
            Log.Info("*** End wait: " + message + " File: " + FileSpec);
        }

        /// <summary>
        /// Runs on the long-running task from CanProceedWithFinalClose. The finally block always
        /// completes the upload transfer, releases the read lock, and calls cacheManager.FileClose,
        /// even on the early return.
        /// </summary>
        bool FinalCloseHandler()
        {
            Log.Verbose($"FinalCloseHandler for '{CacheInfo.FileSpec}'");
            cacheLock.EnterReadLock();

            try
            {
                // A write after the close started changed the token, so nothing is uploaded now;
                // the changes wait for a later close.
                if (tokenForFinalCloseHandler != changeToken)
                {
                    Log.Info($"File '{CacheInfo.FileSpec}' was modified delay updates until final close");
                    return false;
                }

                if (IsLocalOnly == false)
                {
                    // the order here is important, file needs to be uploaded first because it creates the server file id
                    bool updated = false;
                    if (Modified)
                    {
                        updated = UploadFileIfModified();
                    }
                    // Metadata is sent only when the upload did not fail, since the upload may
                    // have created the server id it needs.
                    if (MetadataDirty && !_uploadFailed)
                    {
                        using (var ctx = new Connectors.ConnectorContext(cacheManager.ConnectorManager))
                        {
                            var c = ctx.Connector;
                            CacheInfo.SetupConnector(c);
                            if (c.FileSetInfo())
                            {
                                MetadataDirty = false;
                            }
                        }
                    }

                    // CanProceedWithFinalClose does not start this task when DeleteOnClose is
                    // already set, so this branch covers a delete requested while the upload was
                    // in progress.
                    if (updated && DeleteOnClose)
                    {
                        using (var ctx = new Connectors.ConnectorContext(cacheManager.ConnectorManager))
                        {
                            var c = ctx.Connector;
                            CacheInfo.SetupConnector(c);
                            Log.Info("Deleting file after upload due to delete on close '" + CacheInfo.FileSpec + "'");
                            if (! c.FileDelete())
                            {
                                Log.Error("Unable to delete file after upload, error='" + c.ErrorMessage +"'");
                            }
                        }
                    }
                }
                // Cleared unless the upload failed, so a failed upload stays pending for a later close.
                if (!_uploadFailed)
                {
                    Modified = false;
                    MetadataDirty = false;
                }
            }
            finally
            {
                fileUploadInterrupt.Complete();
                cacheLock.ExitReadLock();
                cacheManager.FileClose(this);
            }

            return true;
        }

        void NotifyFileRemoved(CacheInfo cacheInfo)
        {
            if (OnFileRemovedFromCache != null)
            {
                this.OnFileRemovedFromCache(this, cacheManager.GetFileInfoEventArgs(cacheInfo, false));
            }
        }

        void NotifyFileUpdated(CacheInfo cacheInfo, bool flushPending = false)
        {
            if (OnFileUpdatedInCache != null)
            {
                this.OnFileUpdatedInCache(this, cacheManager.GetFileInfoEventArgs(cacheInfo, flushPending));
            }
        }

        /// <summary>
        /// Gives callers the lock directly; every EnterWriteLock must be matched by ExitWriteLock
        /// on the same thread.
        /// </summary>
        public void EnterWriteLock()
        {
            cacheLock.EnterWriteLock();
        }

        public void ExitWriteLock()
        {
            cacheLock.ExitWriteLock();
        }

        /// <summary>
        /// Holds this entry's write lock for the whole operation. It locks the destination parent
        /// (upgradeable read, then write) and closes every entry it opened in the outer finally
        /// block.
        /// </summary>
        public WDResult Rename(String toFileSpec, bool replaceExisting)
        {
            var result = WDResult.Ok();

            CacheFile? fromParent = null;
            CacheFile? existingDestCache = null;
            CacheFile? toParent = null;
            CacheFile? oldParent = null;

            bool sameDirectory = false;
            bool exists = false;
            bool closeFromParent = false;
            WebDriveFileInfo existingInfo;

            String oldFileSpec = CacheInfo.FileSpec;
            cacheLock.EnterWriteLock();
            Log.Info($"=> Rename cache file from '{oldFileSpec}' to '{toFileSpec}' Attributes: {CacheInfo.FileInfo.FileAttributes}");

            try
            {
                Log.Debug($"from: {oldFileSpec} id: {CacheInfo.FileInfo.ServerFileId} parent: {CacheInfo.FileInfo.ServerParentFileId} ");
                bool currentIsLocalOnly = IsLocalOnly;
                bool toFileIsLocalOnly = cacheManager.IsFileNameLocalOnly(toFileSpec, IsDirectory);

                // Pending changes are uploaded first, so the server has the current content before
                // the rename; the result is not checked.
                UploadFileIfModified();
                var fromParentDir = Utility.GetParentDirectory(CacheInfo.FileSpec);
                var toParentDir = Utility.GetParentDirectory(toFileSpec);

                // keep metadata about all directories in the path around,
                // so that creation of new file does not require fetching all parent informtation again
                result = cacheManager.FileOpen(toParentDir, out toParent);
                if (!result.Success)
                {
                    return result;
                }

                Log.Debug("toParentDirectory serverFileid='" + toParent.CacheInfo.FileInfo.ServerFileId + "'");

                String toFilename = Path.GetFileName(toFileSpec);
                // The destination spec is rebuilt from the parent's stored spec and the file name,
                // so it matches how the parent is stored in the cache.
                toFileSpec = Utility.Combine(toParent.CacheInfo.FileSpec, toFilename, false);

                sameDirectory = fromParentDir == toParentDir;

                bool sameFileSpec = false;

                // get directory for renamed file, keep it around since we always need it
                toParent.cacheLock.EnterUpgradeableReadLock();
                try
                {
                    // Only moves between directories open the source parent, and only they are
                    // refused when the destination is shared with me and the file is not local
                    // only.
                    if (!sameDirectory)
                    {
                        result = cacheManager.FileOpen(fromParentDir, out fromParent, CacheManager.OpenOptions.None);
                        if (!result.Success)
                        {
                            return result;
                        }

                        if (toParent.CacheInfo.FileInfo.IsSharedWithMe && !IsLocalOnly)
                        {
                            return result = WDResult.Fail(WDErrorCode.AccessDenied, $"Rename from '{CacheInfo.FileSpec}' to '{toFileSpec}' not allowed in Shared with Me directory");
                        }
                    }
                    else
                    {
                        // if file spec is different only in case we can presume it's the same store and serverfile id
                        if (toFileSpec.Equals(CacheInfo.FileSpec, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sameFileSpec = true;
                        }
                    }

                    exists = toParent.GetDirectory().FileFind(toFilename, out existingInfo);
                    if (exists && !replaceExisting && !sameFileSpec)
                    {
                        return result = WDResult.Fail(WDErrorCode.FileAlreadyExists, String.Format("Unable to rename file '{0}' because destination '{1}' already exists", CacheInfo.FileSpec, toFileSpec));
                    }

                    // renaming from regular file onto local only file, download first
                    if (toFileIsLocalOnly && !currentIsLocalOnly && IsFile)
                    {
                        // The content is downloaded while the file is still regular, because a
                        // local-only file is never fetched from the server.
                        Log.Info("Renaming into Local Only file, download " + CacheInfo.FileSpec + " file into cache");
                        Download();
                    }

                    toParent.cacheLock.EnterWriteLock();
                    // Keeps PreAccessCheck from refreshing the destination listing while its
                    // entries are being edited.
                    toParent.SetPreventStateChange(true);
                    try
                    {
                        // destination exists in cache already, release from cache first
                        if (exists && !sameFileSpec)
                        {
                            // The destination entry is opened only when it already has a cache
                            // file, and is deleted from the cache after the server rename
                            // succeeds.
                            if (cacheManager.FileOpen(toFileSpec, out existingDestCache, CacheManager.OpenOptions.OpenOnlyIfCacheFileExists).Success)
                            {
                                Log.Verbose("destination cache file exists for rename " + toFileSpec);
                            }
                        }

                        bool renameServerSide = true;

                        // if source or destination is local only we dont need to pass rename to server
                        // this includes directories too
                        if (currentIsLocalOnly || (toFileIsLocalOnly && !currentIsLocalOnly) )
                        {
                            // Only regular-to-regular renames go to the server. Local-to-regular
                            // renames set Modified instead, so the content is uploaded under the
                            // new name at close.
                            renameServerSide = false;
                        }

                        bool modforLocalOnlyToRegularRename = false;

                        if (currentIsLocalOnly && !toFileIsLocalOnly)
                        {
                            Modified = true;
                            modforLocalOnlyToRegularRename = true;
                        }

                        if (renameServerSide)
                        {
                            bool success = false;
                            using (var ctx = new Connectors.ConnectorContext(cacheManager.ConnectorManager))
                            {
                                var c = ctx.Connector;
                                CacheInfo.SetupConnector(c);
                                c.DestinationFolderId = toParent.CacheInfo.FileInfo.ServerFileId;
                                c.DestinationFileSpec = toFileSpec;
                                c.ReplaceExisting = replaceExisting;
                                c.DestinationExists = exists;
                                success = c.FileRename();

                                if (success)
                                {
                                    // The server may return a new id, and the destination folder
                                    // becomes the new server parent.
                                    CacheInfo.FileInfo.ServerFileId = c.RemoteFileInfo.ServerFileId;
                                    CacheInfo.FileInfo.ServerParentFileId = c.DestinationFolderId;
                                }
                            }

                            if (!success)
                            {
                                return result = WDResult.Fail(WDErrorCode.RenamedFailed, string.Format("Rename from '{0}' to '{1}' failed", CacheInfo.FileSpec, toFileSpec));
                            }
                        }

                        // delete destination after successutf rename, 
                        if (existingDestCache != null)
                        {
                            // No server call, because the server rename already replaced it.
                            // DeleteCacheFileOnly keeps the listing entry, whose name this file
                            // takes over.
                            existingDestCache.Delete(false, true);
                            cacheManager.FileClose(existingDestCache);
                            existingDestCache = null;
                        }

                        WebDriveFileInfo oldFileInfo = CacheInfo.FileInfo.Clone();
                        String oldFilename = oldFileInfo.FileName;
                        oldFileInfo.FileName = toFilename;

                        if (sameDirectory)
                        {
                            // In the same directory, an existing destination entry is removed
                            // first, then this file's entry is renamed in place from oldFilename.
                            if (replaceExisting & exists)
                            {
                                toParent.GetDirectory().FileDelete(oldFileInfo.FileName);
                            }

                            if (!toParent.GetDirectory().FileUpdate(oldFileInfo, oldFilename))
                            {
                                return result = WDResult.Fail(WDErrorCode.RenamedFailed, string.Format("Rename from '{0}' to '{1}' failed, unable to update parent directory", CacheInfo.FileSpec, toFileSpec));
                            }
                        }
                        else
                        {
                            // For a move, the entry leaves the source listing and is upserted into
                            // the destination listing.
                            fromParent.GetDirectory().FileDelete(CacheInfo.FileInfo.FileName);
                            // returns false if failes, but we ignore it
                            toParent.GetDirectory().FileCreate(oldFileInfo, FileAddMode.Upsert);

                            CacheInfo.ParentFileId = toParent.CacheInfo.ParentFileId;
                            Log.Debug($"relocating to different folder parentID now is {CacheInfo.ParentFileId}");
                            // The previous parent reference is closed in the finally block, and
                            // the destination parent becomes this entry's parent; closeFromParent
                            // stops that reference from being closed.
                            if (GetParentDirectory() != null)
                            {
                                oldParent = GetParentDirectory();
                            }
                            SetParentDirectory(toParent);
                            closeFromParent = true;
                        }

                        CacheInfo.FileSpec = toFileSpec;
                        CacheInfo.FileInfo.FileName = toFilename;
                        // For a move, the final ParentFileId is the destination directory's
                        // FileId.
                        if (!sameDirectory)
                        {
                            CacheInfo.ParentFileId = toParent.CacheInfo.FileId;
                        }

                        if (modforLocalOnlyToRegularRename)
                        {
                            // A local-only file becoming regular over an existing server file
                            // takes that file's server id and parent, so the upload at close
                            // updates that file instead of making a new one.
                            if (exists && !String.IsNullOrEmpty(existingInfo.ServerFileId))
                            {
                                Log.Debug($"before switch to non local, existing serverFileId='{CacheInfo.FileInfo.ServerFileId}' parent='{CacheInfo.FileInfo.ServerParentFileId}'");
                                CacheInfo.FileInfo.ServerFileId = existingInfo.ServerFileId;
                                CacheInfo.FileInfo.ServerParentFileId = existingInfo.ServerParentFileId;
                                Log.Info($"switching from local to non local file and preserving existing server file-id '{existingInfo.ServerFileId}' parent-id '{existingInfo.ServerParentFileId}'");
                            }
                        }

                        // The new local-only status and details are saved to the database before
                        // the background info is brought up to date.
                        IsLocalOnly = toFileIsLocalOnly;
                        cacheManager.CacheDatabase.FileUpdate(CacheInfo);

                        // make sure async cache info is up to date with rename
                        asyncCacheInfo.FileSpec = CacheInfo.FileSpec;
                        asyncCacheInfo.FileInfo.FileName = CacheInfo.FileInfo.FileName;
                        asyncCacheInfo.ParentFileId = CacheInfo.ParentFileId;

                        asyncCacheInfo.FileInfo.ServerFileId = CacheInfo.FileInfo.ServerFileId;
                        asyncCacheInfo.FileInfo.ServerParentFileId = CacheInfo.FileInfo.ServerParentFileId;
                    }
                    finally
                    {
                        toParent.SetPreventStateChange(false);
                        toParent.cacheLock.ExitWriteLock();
                    }
                }
                finally
                {
                    toParent.cacheLock.ExitUpgradeableReadLock();
                }
                // The destination parent is now held as this entry's parent, so the finally block
                // must not close it.
                if (closeFromParent)
                {
                    toParent = null;
                }
            }
            finally
            {
                // Closes every entry opened during the rename, including on failed returns, and
                // releases this entry's write lock last.
                if (fromParent != null) { cacheManager.FileClose(fromParent); }
                if (existingDestCache != null) { cacheManager.FileClose(existingDestCache); }
                if (toParent != null) { cacheManager.FileClose(toParent); }
                if (oldParent != null) { cacheManager.FileClose(oldParent); }

                Log.Debug($"exiting rename serverfileid='{CacheInfo.FileInfo.ServerFileId}' parent='{CacheInfo.FileInfo.ServerParentFileId}'");
                Log.Info($"<= Rename cache file from '{oldFileSpec}' to '{toFileSpec}' return {result.IsSuccess}");

                cacheLock.ExitWriteLock();
            }

            return result;
        }
    }
}
