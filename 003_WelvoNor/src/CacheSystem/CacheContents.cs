/*
 * Keeps running cache totals: file count, file bytes, directory count, directory bytes and
 * whole-cache bytes. One private lock object guards all five fields, so each get, set or
 * adjustment is atomic on its own. Reading several totals in a row is not one consistent snapshot,
 * because another thread can change a value between the reads. Callers either overwrite a total
 * through its setter or shift it with the matching Modify method, and the Modify methods never let
 * a total go below zero.
 */
using Microsoft.Data.Sqlite;
using NLog;
using ZalneTec;
using System.Collections.Concurrent;
using WelvoNor.Connectors;

namespace WelvoNor.CacheSystem
{
    public class CacheContents
    {
        /// <summary>
        /// The single monitor shared by every property and Modify method, so updates to different
        /// totals also wait on each other.
        /// </summary>
        private object myLock = new object();

        private int _fileCount;

        public int FileCount
        {
            get
            {
                lock (myLock)
                {
                    return _fileCount;
                }
            }
            set
            {
                lock (myLock)
                {
                    _fileCount = value;
                }
            }
        }

        /// <summary>
        /// Adds a signed delta under the lock and clamps at zero, e.g. a count of 3 adjusted by -5
        /// ends at 0 rather than -2, so over-counted removals cannot leave a negative total.
        /// </summary>
        public void ModifyFileCount(int add)
        {
            lock (myLock)
            {
                _fileCount += add;
                if (_fileCount < 0)
                    _fileCount = 0;
            }
        }

        private long _totalFileBytes;

        public long TotalFileBytes
        {
            get
            {
                lock (myLock)
                {
                    return _totalFileBytes;
                }
            }
            set
            {
                lock (myLock)
                {
                    _totalFileBytes = value;
                }
            }
        }

        /// <summary>
        /// Same clamp-at-zero rule for the byte total; a delta of -2048 applied to 1024 leaves 0.
        /// </summary>
        public void ModifyTotalFileBytes(long add)
        {
            lock (myLock)
            {
                _totalFileBytes += add;
                if (_totalFileBytes < 0)
                    _totalFileBytes = 0;
            }
        }

        private int _directoryCount;

        public int DirectoryCount
        {
            get
            {
                lock (myLock)
                {
                    return _directoryCount;
                }
            }
            set
            {
                lock (myLock)
                {
                    _directoryCount = value;
                }
            }
        }

        /// <summary>
        /// Directory count adjustment; like the other Modify methods, the read, add and clamp all
        /// happen inside one lock so concurrent callers cannot lose an update.
        /// </summary>
        public void ModifyDirectoryCount(int add)
        {
            lock (myLock)
            {
                _directoryCount += add;
                if (_directoryCount < 0)
                    _directoryCount = 0;
            }
        }

        private long _totalDirectoryBytes;

        public long TotalDirectoryBytes
        {
            get
            {
                lock (myLock)
                {
                    return _totalDirectoryBytes;
                }
            }
            set
            {
                lock (myLock)
                {
                    _totalDirectoryBytes = value;
                }
            }
        }

        /// <summary>
        /// Clamp-at-zero adjustment for directory bytes, matching the file-bytes method.
        /// </summary>
        public void ModifyTotalDirectoryBytes(long add)
        {
            lock (myLock)
            {
                _totalDirectoryBytes += add;
                if (_totalDirectoryBytes < 0)
                    _totalDirectoryBytes = 0;
            }
        }

        private long _totalCacheBytes;

        public long TotalCacheBytes
        {
            get
            {
                lock (myLock)
                {
                    return _totalCacheBytes;
                }
            }
            set
            {
                lock (myLock)
                {
                    _totalCacheBytes = value;
                }
            }
        }


        /// <summary>
        /// Adjusts the whole-cache byte total; it is kept separately from the file and directory
        /// byte totals and is not derived from them here.
        /// </summary>
        public void ModifyTotalCacheBytes(long add)
        {
            lock (myLock)
            {
                _totalCacheBytes += add;
                if (_totalCacheBytes < 0)
                    _totalCacheBytes = 0;
            }
        }

    }

}
