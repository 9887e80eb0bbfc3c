/*
 * Tracks the cache files and folders that are open, keyed by file spec, with a reference count on
 * each entry. Open, OpenById and OpenByServerFileId each add a reference to an entry already in
 * the pool. OpenOrCreate builds a new entry and links it to its open parent folder, which takes a
 * reference on that folder. Close gives back one reference; when the final instance can close, it
 * also closes the parent and removes the entry. Every compound step runs under one lock. A count
 * of open non-folder entries drives an event that WaitUntilAllFilesClosed blocks on.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;

namespace WelvoNor.CacheSystem
{
    public class CacheFilePool : IDisposable
    {
        private LoggerInstance Log;
        /// <summary>
        /// The values carry their own reference counts. The dictionary is concurrent, but each
        /// lookup-then-change in this class still runs under myLock, so no two threads can
        /// interleave those steps.
        /// </summary>
        private ConcurrentDictionary<string, CacheFile> cacheDict = new();
        private object myLock = new();
        /// <summary>
        /// Starts signalled because nothing is open yet. FileAdded resets it when the count goes
        /// from 0 to 1, and FileRemoved sets it again when the count drops back to 0.
        /// </summary>
        private ManualResetEvent _eventFilesOpen = new ManualResetEvent(true);
        /// <summary>
        /// Counts only entries whose IsFile is true. It is changed only inside FileAdded and
        /// FileRemoved, and every caller of those already holds myLock.
        /// </summary>
        private int _numOpenFiles = 0;

        public CacheManager CacheManager { get; set; }

        public CacheFilePool(CacheManager cacheManager, LoggerInstance logger)
        {
            this.Log = logger;
            this.CacheManager = cacheManager;
        }

        public void Dispose() {

            Log.Debug($"CacheFilePool:Dispose count={cacheDict.Count}");
        }


        /// <summary>
        /// Every returned entry has had AddRef called, so the caller must Close each one. An entry
        /// that matches either flag is added once, because both checks only set the same bool.
        /// </summary>
        public List<CacheFile> GetOpenCacheFiles(bool includeFolders, bool includeFiles)
    {
            List<CacheFile> list = new List<CacheFile>();
            lock (myLock)
            {
                foreach (var entry in cacheDict)
                {
                    var file = entry.Value ;
                    bool add = false;
                    if (file.IsDirectory && includeFolders) add = true;
                    if (file.IsFile && includeFiles) add = true;
                    if (add)
                    {
                        file.AddRef();
                        list.Add(file);
                    }
                }
            }


            return list;
        }

        /// <summary>
        /// Builds a JSON snapshot, indented, of each entry with its spec, reference count, type and
        /// parent spec. Any entry that is not IsDirectory is counted as a file. No references are
        /// taken.
        /// </summary>
        public void GetOpenFileState(out string fileState)
        {
            CacheOpenFileState state = new();

            lock (myLock)
            {
                foreach (var entry in cacheDict)
                {
                    var file = entry.Value;
                    CacheOpenFileInfo info = new();
                    info.FileName = file.CacheInfo.FileSpec;
                    info.RefCounter = file.RefCounter();
                    if (file.IsDirectory)
                    {
                        state.OpenFolderCount++;
                        info.Type = "Folder";
                    }
                    else
                    {
                        state.OpenFileCount++;
                        info.Type = "File";
                    }

                    if (file.GetParentDirectory() != null)
                        info.ParentFolder = file.GetParentDirectory().CacheInfo.FileSpec;

                    state.OpenFileList.Add(info);
                }

                fileState = JsonConvert.SerializeObject(state, Formatting.Indented);
            }

        }



        /// <summary>
        /// First tries Open, which adds a reference when the spec is already pooled. Otherwise it
        /// builds a new CacheFile and adds it. If the spec is not a root folder, it looks up the
        /// parent spec from Utility.GetParentDirectory. For example, opening a file inside a folder
        /// that is already pooled raises that folder's count by one, and Close later returns that
        /// reference. If the folder is not pooled, no parent is linked.
        /// </summary>
        public bool OpenOrCreate(string FileSpec, bool addedToCache, CacheInfo Info, CacheManager.OpenOptions openOptions, out CacheFile file, out bool created)
        {
            bool success = false;
            file = null!;
            created = false;
            lock (myLock)
            {
                success = Open(FileSpec, out file);
                if (!success)
                {
                    file = new CacheFile(CacheManager, addedToCache, Info, openOptions, CacheManager.SiteParams);
                    success = cacheDict.TryAdd(FileSpec, file);
                    if (success) FileAdded(file);
                    if (success && !Utility.IsRootFolder(FileSpec))
                    {
                        if (Open(Utility.GetParentDirectory(FileSpec), out var parentDirFile))
                        {
                            file.SetParentDirectory(parentDirFile);
                        }
                    }
                    created = true;
                    file.UpdateLastUsedTime(true);
                    Log.Debug($" CacheFilePool.Open('{FileSpec}') CREATED ID='{Info.FileId}' refCount({file.RefCounter()})");
                }
            }
            return success;
        }
        /// <summary>
        /// A successful lookup adds a reference and refreshes the last-used time. Each true result
        /// must be matched by one Close.
        /// </summary>
        public bool Open(string FileSpec, out CacheFile file)
        { 
            var success = false;
            file = null!;
            lock (myLock)
            {
                success = cacheDict.TryGetValue(FileSpec, out file);
                if (success)
                {
                    file.AddRef();
                    file.UpdateLastUsedTime(true);
                    Log.Debug($"CacheFilePool.Open('{FileSpec}') RefCount={file.RefCounter()}");
                }
            }
            return success; 
        }

        /// <summary>
        /// Scans every pooled entry and compares CacheInfo.FileId, so the cost grows with the pool
        /// size. Unlike Open, it does not refresh the last-used time.
        /// </summary>
        public bool OpenById(long fileId, out CacheFile file)
        {
            var success = false;
            file = null!;
            lock (myLock)
            {
                foreach (var entry in cacheDict)
                {
                    var f = entry.Value;
                    if (f.CacheInfo.FileId == fileId)
                    {
                        file = f;
                        file.AddRef();
                        success = true;
                        Log.Debug($"CacheFilePool.OpenById('{fileId}-{file.CacheInfo.FileSpec}') RefCount={file.RefCounter()}");
                    }
                }
            }
            return success;
        }

        public bool OpenByServerFileId(string serverFileId, out CacheFile file)
        {
            var success = false;
            file = null!;
            lock (myLock)
            {
                foreach (var entry in cacheDict)
                {
                    var f = entry.Value;
                    if (f.CacheInfo.FileInfo.ServerFileId == serverFileId)
                    {
                        file = f;
                        file.AddRef();
                        success = true;
                        Log.Debug($"CacheFilePool.OpenByServerFileId('{serverFileId}-{file.CacheInfo.FileSpec}') RefCount={file.RefCounter()}");
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Returns false and changes nothing when From is not pooled. The moved entry is counted as
        /// removed and then added, so _numOpenFiles ends where it started.
        /// </summary>
        public bool Rename(string From, string To)
        {
            lock (myLock)
            {
                Log.Debug($"CacheFilePool.Rename('{From}') to '{To}'");
                if (cacheDict.TryRemove(From, out var file))
                {
                    FileRemoved(file);
                    // A replaced destination that is still open leaves the pool; its own Close ends it.
                    if (cacheDict.TryRemove(To, out var replaced)) FileRemoved(replaced);
                    var success = cacheDict.TryAdd(To, file);
                    if (success) FileAdded(file);
                    return success;
                }

            }
            return false;
        }

        private void OnFinalCloseComplete(CacheFile file)
        {
            Close(file);
        }

        /// <summary>
        /// Returns true only when this call removed the entry. For a final instance that passes
        /// CanProceedWithFinalClose, it runs DoFinalClose, closes the parent, releases its own
        /// reference and removes the entry. If CanProceedWithFinalClose returns false, nothing is
        /// released and the entry stays. An instance that is not final only releases one reference.
        /// </summary>
        public bool Close(CacheFile file)
            {
            var removed = false;
            lock (myLock)
            {
                Log.Debug($"=> CacheFilePool.Close('{file.CacheInfo.FileSpec}') refCount({file.RefCounter()})");

                if (file.IsFinalInstance())
                {
                    bool canClose = file.CanProceedWithFinalClose();
                    if (canClose)
                    {
                        file.DoFinalClose();
                    // also decrement reference for parent directory
                        
                        if (file.GetParentDirectory() != null)
                            Close(file.GetParentDirectory());
                        file.Release();
                        // Only this instance is removed, not an entry that a rename put under the same name.
                        removed = cacheDict.TryRemove(new KeyValuePair<string, CacheFile>(file.CacheInfo.FileSpec, file));
                        if (removed)
                            FileRemoved(file);
                    }
                }
                else
                {
                    file.Release();
                }
                Log.Debug($"<= CacheFilePool.Close('{file.CacheInfo.FileSpec}') refCount({file.RefCounter()}) totalOpenFiles({_numOpenFiles}) removed={removed}");
            }
            return removed;
        }

        /// <summary>
        /// Folders are ignored. Reaching zero open files wakes any thread blocked in
        /// WaitUntilAllFilesClosed.
        /// </summary>
        private void FileRemoved(CacheFile f)
        {
            if (f.IsFile)
            {
                _numOpenFiles--;
                if (_numOpenFiles == 0)
                    _eventFilesOpen.Set();
            }
        }

        /// <summary>
        /// The event is reset before the increment, on the 0-to-1 step only. Later additions leave
        /// it unsignalled.
        /// </summary>
        private void FileAdded(CacheFile f) {
            if (f.IsFile)
            {
                if (_numOpenFiles == 0)
                    _eventFilesOpen.Reset();
                _numOpenFiles++;
            }
        }

        /// <summary>
        /// Returns at once if no files are open. Folders that are still open do not hold it up, and
        /// there is no timeout.
        /// </summary>
        public void WaitUntilAllFilesClosed()
        {
            Log.Info("Waiting for all files to close ...");
            _eventFilesOpen.WaitOne();
            Log.Info("All files have been closed");
        }

    }


}
