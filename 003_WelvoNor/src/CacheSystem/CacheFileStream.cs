/*
 * Backs one remote file with a local cache file, and opens the FileStream on that file only when
 * it is first needed. DownloadFile fills the local file through a connector in one of two ways:
 * the connector either calls OnDownloadData with chunks placed by offset, or writes straight into
 * the stream handed to it. EnsureFileIsValid stands in front of Read, Write and SetEndOfFile. It
 * lets one caller download and makes the others wait on an event. After a successful download,
 * CacheInfo gets the times and the local length, and OnFileDownloaded is raised. Stream reads and
 * writes run under myLock.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Threading;
using WelvoNor.Connectors;

namespace WelvoNor.CacheSystem
{
    public class CacheFileStream
    {
        public delegate void OnFileDownloadedHandler(CacheInfo info);
        public event OnFileDownloadedHandler OnFileDownloaded = null!;

        /// <summary>
        /// This is the local path that the FileStream opens. cacheInfo.FileSpec is the logical
        /// spec, and the log messages print both.
        /// </summary>
        string cacheFileSpec;
        /// <summary>
        /// Null until OpenLocalCacheFile succeeds, and set back to null by CloseLocalCacheFile.
        /// </summary>
        FileStream cacheFileStream = null!;
        ConnectorManager connectorManager;
        CacheInfo cacheInfo;
        const int DOWNLOADINPROGRESS = 1;
        const int DOWNLOADIDLE = 0;
        /// <summary>
        /// EnsureFileIsValid switches this value with Interlocked.CompareExchange, so only one
        /// caller at a time runs DownloadFile.
        /// </summary>
        int _downloadState = DOWNLOADIDLE;

        private LoggerInstance Log;

        public CacheFileStream(ConnectorManager theConnectorManager, CacheInfo theCacheInfo, string fileSpec, LoggerInstance loggerInstance)
        {
            Log = loggerInstance;
            connectorManager = theConnectorManager;
            cacheInfo = theCacheInfo;
            cacheFileSpec = fileSpec;
        }

        public string StreamName { get; set; }
        public DateTime ServerModifiedTime { get; set; }
        public FileTransferInterrupt TransferInterrupt { get; set; }

        private object myLock = new();
        /// <summary>
        /// DownloadFile resets this when it starts and sets it in its finally block. Threads
        /// waiting in EnsureFileIsValid therefore wake even when the download throws.
        /// </summary>
        private ManualResetEvent eventDownloadComplete = new ManualResetEvent(false);

        /// <summary>
        /// The connector calls this for each chunk. Each chunk is written at its own offset, and
        /// false is returned when that write fails.
        /// </summary>
        public bool OnDownloadData(long offset, byte[] array, int length)
        {
            return WriteToFile(array, offset, length);
        }

        public void AbortDownload(bool wait = true)
        {
        }

        /// <summary>
        /// A connector that supports callbacks sends its data through OnDownloadData. In that
        /// branch the stream must already be open, which EnsureFileIsValid does before calling
        /// here. Any other connector gets the local path and the stream, rewound to 0. On failure
        /// the state is set to 0 and no event is raised.
        /// </summary>
        public bool DownloadFile()
        {
            bool success = false;
            eventDownloadComplete.Reset();
            try
            {
                using (var context = new ConnectorContext(connectorManager))
                {
                    Connector connector = context.Connector;
                    if (connector.SupportsTransferCallback)
                        connector.OnDownloadData += OnDownloadData;
                    else
                    {
                        OpenLocalCacheFile();
                        connector.LocalFile = cacheFileSpec;
                        connector.LocalFileStream = cacheFileStream;
                        cacheFileStream.Seek(0, SeekOrigin.Begin);
                    }
                    cacheInfo.SetupConnector(connector);
                    success = connector.FileDownload(OnDownloadData);
                    // The server's modified time is read only when the transfer succeeded and
                    // FileGetInfo also succeeded. Otherwise ServerModifiedTime keeps its earlier
                    // value, which starts as DateTime.MinValue.
                    if (success && connector.FileGetInfo())
                    {
                        ServerModifiedTime = connector.RemoteFileInfo.LastModifiedTime;
                    }
                    // close the downloaded file - should be less issues with virus scanning programs if
                    // we keep and release the cache file open as a short-term thing
                    CloseLocalCacheFile();

                    // Reopens for the length read below, which needs an open stream.
                    if (success)
                        OpenLocalCacheFile();
                }
                if (success)
                {
                    cacheInfo.DownloadedTime = Utility.GetCurrentTime();

                    cacheInfo.ServerModTimeWhenCached = ServerModifiedTime;
                    cacheInfo.FileInfo.LastModifiedTime = ServerModifiedTime;

                    // The length comes from the local file just written, not from the server's
                    // metadata.
                    cacheInfo.FileInfo.FileLength = cacheFileStream.Length;

                    Log.Info($"File '{cacheInfo.FileSpec}' downloaded into cache. Length: {Utility.FormatBytes(cacheInfo.FileInfo.FileLength)} Server Modified Time: '{Utility.FormatDateTime(ServerModifiedTime)}'");
                    OnFileDownloaded?.Invoke(cacheInfo);
                }
                // This replaces the whole state: StateValid on success and 0 on failure. In both
                // cases the Stale flag is cleared.
                cacheInfo.SetState(success ? CacheInfo.StateValid : 0);
            }
            finally
            {
                eventDownloadComplete.Set();
            }

            return success;
        }

        /// <summary>
        /// Returns null when the file cannot be opened, because the open failure leaves the field
        /// null.
        /// </summary>
        public FileStream GetStream()
        {
            OpenLocalCacheFile();
            return cacheFileStream;
        }

        /// <summary>
        /// Calling it again while the stream is open does nothing. OpenOrCreate creates an empty
        /// file if none exists. The share flags let other handles read, write and delete the file.
        /// An open failure is logged and gives false instead of throwing.
        /// </summary>
        public bool OpenLocalCacheFile()
        {
            lock (myLock)
            {
                if (cacheFileStream == null)
                {
                    try
                    {
                        cacheFileStream = new FileStream(cacheFileSpec, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Unable to open cache file for '{cacheInfo.FileSpec}' - '{cacheFileSpec}'", ex);
                        return false;
                    }
                }
            }
            return true;
        }


        public bool EnsureFileIsValid(bool waitForDownload = false, bool downloadIfNeeded = true)
        {
            bool success = false;
            if (OpenLocalCacheFile()==false)
                return false;
            if (cacheInfo.IsValid)
                return true;
            if (Interlocked.CompareExchange(ref _downloadState, DOWNLOADINPROGRESS, DOWNLOADIDLE)
                == DOWNLOADIDLE)
            {
                // we won the download race - do the work now
                success = DownloadFile();
                // Going back to idle allows a later call to download again once the content is no
                // longer valid.
                _downloadState = DOWNLOADIDLE;
            }
            else {
                // we lost the download race - wait for winner
                eventDownloadComplete.WaitOne();
                // The winner has finished and set the event, so validity now shows its result.
                success = cacheInfo.IsValid;
            }

            return success;

        }

        /// <summary>
        /// Disposing the stream and nulling the field makes the next OpenLocalCacheFile open a
        /// fresh stream.
        /// </summary>
        public void CloseLocalCacheFile()
        {
            if (cacheFileStream != null)
            {
                cacheFileStream.Dispose();
                cacheFileStream = null!;
            }
        }
        /// <summary>
        /// After flushing, the position is rewound to 0.
        /// </summary>
        public void Flush()
        {
            // flush any in progress writes
            lock (myLock)
            {
                if (cacheFileStream != null)
                {
                    cacheFileStream.Flush();
                    cacheFileStream.Seek(0, SeekOrigin.Begin);
                }
            }
        }

        /// <summary>
        /// Loops until the request is met or Read returns 0 at end of file, and writes into the
        /// array starting at index 0. For example, with a 100-byte file, offset 90 and 20
        /// requested, it gives BytesRead 10 and true. An offset past the end gives 0 bytes and
        /// true.
        /// </summary>
        public bool Read(byte[] array, long Offset, int BytesToRead, out int BytesRead)
        {
            bool success = false;
            BytesRead = 0;

            if (EnsureFileIsValid() == false)
                return false;
            lock (myLock)
            {
                try
                {
                    cacheFileStream.Seek(Offset, SeekOrigin.Begin);
                    while (BytesToRead > 0)
                    {
                        int BytesRecd = cacheFileStream.Read(array, BytesRead, BytesToRead);
                        if (BytesRecd == 0)
                            break;
                        BytesRead += BytesRecd;
                        BytesToRead -= BytesRecd;
                    }
                    success = true;
                }
                catch (Exception ex)
                {
                    Log.Error($"Stream read error on {cacheFileSpec}", ex);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Downloads the content first when it is not valid, so the write is applied on top of it.
        /// </summary>
        public bool Write(byte[] array, long offset, int length)
        {
            if (EnsureFileIsValid(true, true) == false)
                return false;

            return WriteToFile(array, offset, length);
        }


        /// <summary>
        /// Seeks to the offset and then writes, so chunks may arrive in any order. If the stream is
        /// not open, the exception is caught, logged, and false is returned.
        /// </summary>
        public bool WriteToFile(byte[] array, long offset, int length)
        {
            bool success = false;

            lock (myLock)
            {
                try
                {
                    cacheFileStream.Seek(offset, SeekOrigin.Begin);
                    cacheFileStream.Write(array, 0, length);
                    success = true;
                }
                catch (Exception ex)
                {
                    Log.Error($"Stream write error on cache file for '{cacheInfo.FileSpec}' - '{cacheFileSpec}'", ex);
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// OpenLocalCacheFile takes myLock again inside this lock, which works because the lock is
        /// re-entrant on the same thread.
        /// </summary>
        public bool GetFileLength(out long fileLength)
        {
            bool success = false;
            fileLength = 0;
            lock (myLock)
            {
                if (OpenLocalCacheFile() == false)
                    return false;
                if (cacheFileStream != null) {
                    fileLength = cacheFileStream.Length;
                    success = true;
                }
            }


            return success;
        }
        /// <summary>
        /// Cutting to zero throws all content away, so the file only needs to be opened. Any other
        /// length needs valid content first. For example, SetEndOfFile(0) on a file not yet
        /// downloaded just empties it. SetEndOfFile(4096) downloads first, then cuts or extends the
        /// file to 4096 bytes.
        /// </summary>
        public bool SetEndOfFile(long offset)
        {
            if (offset == 0 && OpenLocalCacheFile() == false)
                return false;
            else if (offset != 0 && EnsureFileIsValid(true, true) == false)
                return false;

            lock (myLock)
            {
                cacheFileStream.Position = offset;
                cacheFileStream.SetLength(offset);
                cacheFileStream.Flush();
            }
            return true;
        }
    }
}
