/*
 * Holds the cache metadata for one file or folder: ids, the file info, checkout info, timestamps
 * and validity state flags. The timestamps, checkout info and state are read and written under a
 * lock on each instance. Properties whose getters take that lock, and other runtime-only flags,
 * are kept out of JSON. Clone gives a separate copy that has its own lock. SetupConnector copies
 * the metadata onto a connector before a transfer.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace WelvoNor.CacheSystem
{
    [Serializable]
    public class CacheInfo
    {
        public long FileId { get; set; }
        public bool LoadedFromDatabase { get; set; } = false;

        /// <summary>
        /// IsDirectory is the exact negation of IsFile, so every instance is one or the other.
        /// </summary>
        public bool IsFile { get { return FileInfo.IsFile; } }
        public bool IsDirectory { get { return !IsFile; } }
        public long FileLengthWhenOpened { get; set; }
        public long FileLengthWhenClosed { get; set; }

        /// <summary>
        /// Guards the checkout info, the four timestamps and _state. Clone swaps in a new lock so a
        /// copy never shares one with its source.
        /// </summary>
        private object myLock = new object();

        public WebDriveFileInfo FileInfo { get; set; } = new WebDriveFileInfo();

        [JsonIgnore]
        public FileCheckoutInfo CheckoutInfo {
            get {
                lock (myLock)
                {
                    return _checkoutInfo;
                }
            }
            set {
                lock (myLock) {
                    _checkoutInfo = value;
                }
            }
        }
        private FileCheckoutInfo _checkoutInfo = new FileCheckoutInfo();


        public string FileSpec { get; set; }

        /// <summary>
        /// Path.GetFileName returns null only for a null spec, and that case becomes "". For
        /// example, "/docs/a.txt" gives "a.txt".
        /// </summary>
        public string FileNameOnly
        {
            get {
                var filename = Path.GetFileName(FileSpec);
                if (filename == null) filename = "";
                return filename;
            }
        }
        public string ParentDir {
            get {
                return Utility.GetParentDirectory(FileSpec);
            }
        }
        private DateTime _lastUsedTime = DateTime.MinValue;
        public DateTime LastUsedTime {
            get { 
                lock (myLock) {
                    return _lastUsedTime;
                }
            }
            set {
                lock (myLock)
                {
                    _lastUsedTime= value;
                }

            }
        }
        private DateTime _serverModTimeWhenCached = DateTime.MinValue;
        public DateTime ServerModTimeWhenCached {
            get {
                lock (myLock)
                {
                    return _serverModTimeWhenCached;
                }
            }
            set {
                lock(myLock)
                {
                    _serverModTimeWhenCached = value;
                }
            }
        }

        /// <summary>
        /// Stays true while ServerModTimeWhenCached still holds its MinValue default. A successful
        /// DownloadFile sets that time from the server.
        /// </summary>
        [JsonIgnore]
        public bool NeverUploaded {
            get
            {
                lock (myLock)
                {
                    return (_serverModTimeWhenCached == DateTime.MinValue);
                }
            }
        }
        private DateTime _downloadedTime = DateTime.MinValue;
        public DateTime DownloadedTime {
            get {
                lock (myLock)
                {
                    return _downloadedTime;
                }
            }
            set {
                lock (myLock)
                {
                    _downloadedTime= value;
                }

            }
        }
        private DateTime _lastValidateTime = DateTime.MinValue;
        public DateTime LastValidateTime {
            get {
                lock (myLock)
                {
                    return _lastValidateTime;
                }
            }
            set {
                lock (myLock)
                {
                    _lastValidateTime = value;
                }
            }
        }
        /// <summary>
        /// Returns int.MaxValue when the file has never been validated, so any age check treats it
        /// as the oldest possible. The elapsed time is measured against UtcNow, which matches the
        /// time UpdateLastValidateTime stores. The fraction is dropped, so 90.7 seconds gives 90.
        /// </summary>
        public int SecondsSinceLastValidation() {
            var lastTime = LastValidateTime;
            if (lastTime == DateTime.MinValue)
                return int.MaxValue;
            var elapsedTime = DateTime.UtcNow.Subtract(lastTime);
            return (int) elapsedTime.TotalSeconds;
        }
        public void UpdateLastValidateTime() {
            LastValidateTime = DateTime.UtcNow;
        }
        public long ParentFileId { get; set; } = 0;

        // because above public members that are marked as serializable are automatically
        // serialized by default then it can cause deadlock because many of these functions are locking
        // when they read their value
        // So best not to auto-serialize to JSON unless we are takiong locks
            
        [JsonIgnore]
        public bool IsValid
        {
            get {
                return Utility.IsFlagSet(State, StateValid);
            }
        }

        [JsonIgnore]
        public bool IsStale
        {
            get {
                    return Utility.IsFlagSet(State, StateInvalid);
            }
        }

        /// <summary>
        /// A bit set made from StateValid and StateInvalid.
        /// </summary>
        volatile int _state = 0;

        [JsonIgnore]
        public int State {
            get {
                    int state;
                    lock (myLock)
                    {
                        state = _state;
                    }
                    return state;
            }
        }
        /// <summary>
        /// With setState true the flags are ORed in; with false they are cleared. For example, a
        /// state of 0x3 cleared with 0x1 becomes 0x2. The whole read-modify-write runs under the
        /// lock, so two concurrent changes cannot lose each other's bits. Returns the new state.
        /// </summary>
        public int ChangeState(int flags, bool setState = true)
        {
            int state;
            int stateNew;
            lock (myLock) {
                state = _state;
                if (setState)
                    stateNew = state | flags;
                else
                    stateNew = state = state & ~flags;
                _state = stateNew;
            }
            return stateNew;
        }
        public int SetStateFlags(int flags)
        {
            return ChangeState(flags);
        }
        public int ClearStateFlags(int flags)
        {
            return ChangeState(flags,false);
        }
        /// <summary>
        /// Overwrites every bit with the given value and returns that same value.
        /// </summary>
        public int SetState(int state) {
            lock (myLock) {
                _state=state;
            }
            return state;
        }
        /// <summary>
        /// Clears both the valid and the stale bit, which leaves the content in the Invalid state.
        /// </summary>
        public void Invalidate() {
            ChangeState(StateValid | StateInvalid, false);
        }

        [JsonIgnore]
        public bool SyncNeeded { get; set; }

        [JsonIgnore]
        public bool IsOffline { get; set; }

        [JsonIgnore]
        public bool IsOfflineChild { get; set; }

        [JsonIgnore]
        public bool IsAnyTypeOffline { get { return IsOffline || IsOfflineChild; } }

        public const int StateValid = 0x1;
        public const int StateInvalid = 0x2;

        /// <summary>
        /// The states callers set: Complete is StateValid, Stale is StateInvalid, Invalid clears both.
        /// </summary>
        public static class ContentState
        {
            public const int Invalid = 0;
            public const int Complete = StateValid;
            public const int Stale = StateInvalid;
        }

        /// <summary>
        /// MemberwiseClone copies the fields as they are, including the state and timestamps.
        /// FileInfo and CheckoutInfo are then replaced with their own Clone results, and the lock
        /// is replaced with a new object.
        /// </summary>
        public CacheInfo Clone() {
            var clone = (CacheInfo)this.MemberwiseClone();
            clone.FileInfo = FileInfo.Clone();
            clone.CheckoutInfo = CheckoutInfo.Clone();
            clone.myLock = new object();
            return clone;
        }

        /// <summary>
        /// Fills connector.RemoteFileInfo from this entry's spec and file info, and gives the
        /// connector the result of CheckoutInfo.Clone().
        /// </summary>
        public void SetupConnector(Connectors.Connector connector) {
            connector.RemoteFileInfo.FileSpec = FileSpec;
            connector.RemoteFileInfo.FileAttributes = FileInfo.FileAttributes;
            connector.RemoteFileInfo.ServerFileId = FileInfo.ServerFileId;
            connector.RemoteFileInfo.ServerParentFileId = FileInfo.ServerParentFileId;
            connector.RemoteFileInfo.LastModifiedTime = FileInfo.LastModifiedTime;
            connector.RemoteFileInfo.CreationTime = FileInfo.CreationTime;
            connector.RemoteFileInfo.LastAccessTime = FileInfo.LastAccessTime;
            connector.RemoteFileInfo.Flags = FileInfo.Flags;
            connector.RemoteFileInfo.FileLength = FileInfo.FileLength;
            connector.CheckoutInfo = CheckoutInfo.Clone();
        }
    }
}
