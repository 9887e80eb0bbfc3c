/*
 * Exposes files held by a CacheManager as a WinFsp volume by overriding the FileSystemBase
 * callbacks. Create and Open build one FileDesc per path and share it through Map, counting opens
 * in OpenCount; each open also gets its own FileNode, which holds per-handle directory listing
 * state. Read, Write, SetFileSize and SetBasicInfo act on the descriptor's CacheFile, and Close
 * frees the descriptor once its count reaches zero. Errors are thrown as IOException carrying a
 * Win32 HRESULT, and ExceptionHandler turns that HRESULT back into the NTSTATUS returned to
 * WinFsp. Directory listings are read once per FileNode, sorted, and then handed out one entry per
 * call by index.
 */
using Fsp;
using Fsp.Interop;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;
using System.Collections;
using Newtonsoft.Json;

using System.Diagnostics;
using NLog;
using ZalneTec;
using WelvoNor.CacheSystem;


namespace WelvoNor;

/// <summary>
/// Every callback that takes a FileDesc0 or FileNode0 casts it straight back to the FileDesc or
/// FileNode it handed out from Create or Open.
/// </summary>
internal class Wdfs : FileSystemBase
{
    /// <summary>
    /// Used as the sector size with one sector per allocation unit, so clusters are 4096 bytes;
    /// AllocationSize in every FileInfo is rounded up to this value.
    /// </summary>
    protected const int ALLOCATION_UNIT = 4096;
    private const bool LOGTRACE = false;

    /// <summary>
    /// Set in Init; Open calls it to read the desired and share access of the request being served.
    /// </summary>
    private Fsp.FileSystemHost Host;
    private CacheManager _cacheManager;
    private FileSystem _fs;
    /// <summary>
    /// The cache folder path; Init reads only its creation time, which becomes the volume creation
    /// time.
    /// </summary>
    private string _Path;
    protected LoggerInstance Log;

    #region IO Exceptions
    /// <summary>
    /// The exception carries no message, only the HRESULT; ExceptionHandler reads that HRESULT back
    /// when the exception reaches WinFsp.
    /// </summary>
    protected static void ThrowIoExceptionWithHResult (int HResult)
    {
        throw new IOException(null, HResult);
    }
    /// <summary>
    /// Wraps a Win32 error in the FACILITY_WIN32 HRESULT form: error 2 becomes 0x80070002. The
    /// unchecked cast keeps the high bit set in a negative int.
    /// </summary>
    protected static void ThrowIoExceptionWithWin32 (int Error)
    {
        ThrowIoExceptionWithHResult(unchecked((int)(0x80070000 | Error)));
    }
    /// <summary>
    /// Goes NTSTATUS to Win32 to HRESULT, so that ExceptionHandler can reverse it on the way out.
    /// </summary>
    protected static void ThrowIoExceptionWithNtStatus (int Status)
    {
        ThrowIoExceptionWithWin32((int)Win32FromNtStatus(Status));
    }
    #endregion

    /// <summary>
    /// Holds the one shared FileDesc for each open path. Keys pass through FilenameForMap and the
    /// dictionary also ignores case, so differently cased names reach the same entry. An entry
    /// lives from the first successful Create or Open until Close drops OpenCount to zero.
    /// </summary>
    private ConcurrentDictionary<string, FileDesc> Map = new ConcurrentDictionary<string, FileDesc>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only stores the collaborators; the WinFsp host is not known until Init.
    /// </summary>
    public Wdfs (CacheManager theCacheManager, FileSystem theFileSystem, LoggerInstance log)
    {
        Log = log;
        _fs = theFileSystem;
        _cacheManager = theCacheManager;
        _Path = theCacheManager.UserParams.CacheFolder;
    }

    /// <summary>
    /// Converts exceptions thrown by the callbacks into NTSTATUS codes for WinFsp.
    /// </summary>
    public override int ExceptionHandler (System.Exception ex)
    {
        int Error = ex.HResult;

        // Only HRESULTs in the Win32 facility are decoded: 0x80070002 gives low word 2, which
        // NtStatusFromWin32 maps.
        if (0x80070000 == (Error & 0xffff0000))
            return NtStatusFromWin32((uint)(Error & 0x0000ffff));

        // Anything else, including exceptions not raised by the ThrowIoException helpers, reports
        // a generic I/O error.
        return STATUS_UNEXPECTED_IO_ERROR;
    }

    /// <summary>
    /// Called once by the host before mounting; sets volume-wide behaviour, caching timeouts and
    /// case rules.
    /// </summary>
    public override int Init (Object Host0)
    {
        // WinFsp timeouts are in milliseconds, so the kernel caches file, directory, volume,
        // security, stream and EA information for 30 seconds.
        uint Timeout = 30000;
        Host = (Fsp.FileSystemHost)Host0;
        // The sector size matches ALLOCATION_UNIT, so one cluster is 4096 bytes, the same value
        // used to round AllocationSize.
        Host.SectorSize = ALLOCATION_UNIT;
        Host.SectorsPerAllocationUnit = 1;
        Host.MaxComponentLength = 255;
        Host.FileInfoTimeout = Timeout;
        Host.VolumeInfoTimeout = Timeout;
        Host.FileInfoTimeout = Timeout;
        Host.DirInfoTimeout = Timeout;
        Host.SecurityTimeout = Timeout;
        Host.StreamInfoTimeout = Timeout;
        Host.EaTimeout = Timeout;
        Host.CaseSensitiveSearch = false;
        Host.CasePreservedNames = true;
        Host.UnicodeOnDisk = true;
        Host.PersistentAcls = false;
        // Cleanup is only posted for handles that modified the file or asked for delete, and the
        // pattern reaches ReadDirectoryEntry unchanged.
        Host.PostCleanupWhenModifiedOnly = true;
        Host.PassQueryDirectoryPattern = true;
        Host.FlushAndPurgeOnCleanup = true; // needed for shread, truncate behavior in explorer
        // Read from the cache folder on disk, so the folder must already exist when Init runs.
        Host.VolumeCreationTime = (ulong)System.IO.File.GetCreationTimeUtc(_Path).ToFileTimeUtc();
        Host.VolumeSerialNumber = 0x05120518;
        Host.ReparsePoints = false;
        Host.ReparsePointsAccessCheck = false;

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// Sizes come from the FileSystem object; if it throws ArgumentException the call still
    /// succeeds and both sizes stay zero.
    /// </summary>
    public override int GetVolumeInfo (
        out Fsp.Interop.VolumeInfo VolumeInfo)
    {
        VolumeInfo = new Fsp.Interop.VolumeInfo();
        try
        {
            VolumeInfo.TotalSize = (UInt64)_fs.TotalSpace;
            VolumeInfo.FreeSize = (UInt64)_fs.FreeSpace;
        }
        catch (System.ArgumentException)
        {
        }

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// Reports only attributes: the cache file is opened to read its FileInfo and closed again, and
    /// SecurityDescriptor is never changed.
    /// </summary>
    public override int GetSecurityByName (
        string FileName,
        out uint FileAttributes/* or ReparsePointIndex*/,
        ref byte[] SecurityDescriptor)
    {
        CacheFile cacheFile = null;
        FileAttributes = 0;

        try
        {
            // A failed open becomes ERROR_FILE_NOT_FOUND, which ExceptionHandler turns into the
            // matching NTSTATUS.
            WDResult result = _cacheManager?.FileOpen(FileName, out cacheFile, CacheManager.OpenOptions.None);
            if (!result.IsSuccess)
                ThrowIoExceptionWithWin32(2); // ERROR_FILE_NOT_FOUND

            // Attributes go through the same ProcessFileAttributes step used for directory
            // entries, so both views of a file agree.
            FileAttributes = _fs.ProcessFileAttributes(cacheFile.CacheInfo.FileInfo);
            if (cacheFile != null)
                _cacheManager?.FileClose(cacheFile);

            return STATUS_SUCCESS;
        }
        catch (System.Exception)
        {
            throw;
        }

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// Creates a new file or directory in the cache. Order: reject on a read-only drive, reject on
    /// an existing name, create in the cache, then set attributes, register the descriptor and
    /// return its info.
    /// </summary>
    public override int Create (
        string FileName,
        uint CreateOptions,
        uint GrantedAccess,
        uint FileAttributes,
        byte[] SecurityDescriptor,
        ulong AllocationSize,
        out Object FileNode,
        out Object FileDesc0,
        out Fsp.Interop.FileInfo FileInfo,
        out String NormalizedName)
    {
        FileDesc FileDesc = null;
        WDResult rslt;
        CacheInfo cacheInfo;
        bool isDir;
        CacheFile cacheFile;

        try
        {
            Log.Debug($"fs: => Create '{FileName}' CreateOptions: {CreateOptions}");

            // The read-only check comes before any lookup, so even an existing name reports access
            // denied, not a name collision, on a read-only drive.
            if (_cacheManager.SiteParams.DriveReadOnly)
                ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);

            // does file already exist?
            if (_cacheManager.FileGetInfo(FileName, out cacheInfo).IsSuccess)
                ThrowIoExceptionWithNtStatus(STATUS_OBJECT_NAME_COLLISION);

           
            // The FILE_DIRECTORY_FILE create option alone decides whether a directory is made.
            isDir = (CreateOptions & FILE_DIRECTORY_FILE) != 0;
            // Any failure from the cache manager is reported as access denied, whatever the cause.
            rslt = _cacheManager.FileCreate(FileName, out cacheFile, isDir);
            if (!rslt.IsSuccess)
            {
                ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);
            }

            FileDesc = new FileDesc(_fs);
            FileDesc.cacheFile = cacheFile;
            FileDesc.FileSpec = FileName;

            if ((CreateOptions & FILE_DIRECTORY_FILE) == 0)
            {
                if (null != SecurityDescriptor)
                {
                    var Security = new FileSecurity();
                    Security.SetSecurityDescriptorBinaryForm(SecurityDescriptor);
                }

                // Plain files always get bit 0x20 added, the same Archive bit Overwrite sets
                // through FileAttributes.Archive. Because SetBasicInfo turns 0 into Normal, a
                // directory created with zero attributes ends up stored as Normal.
                FileDesc.SetFileAttributes(FileAttributes | 0x00000020);
            }
            else
            {
                if (null != SecurityDescriptor)
                {
                    var Security = new DirectorySecurity();
                    Security.SetSecurityDescriptorBinaryForm(SecurityDescriptor);
                }
                FileDesc.SetFileAttributes(FileAttributes);
            }

            // Each open gets its own FileNode, so enumeration state is never shared between
            // handles.
            FileNode = new FileNode(_fs);
            FileDesc0 = FileDesc;
            NormalizedName = null;
            // The count goes to 1 before the descriptor is published in Map, so an Open that finds
            // it at once adds to a live count.
            Interlocked.Increment(ref FileDesc.OpenCount);
            // If an entry already exists under this key, TryAdd leaves it in place and returns
            // false.
            Map.TryAdd(FilenameForMap(FileName), FileDesc);

            return FileDesc.GetFileInfo(out FileInfo);
        }
        catch (System.Exception ex)
        {
            Log.Error($"fs: Create exception caught '{FileName}' error: {ex.Message} trace: {ex.StackTrace}");
            // Only a descriptor holding a FileStream has something to release here; cache-backed
            // descriptors have no Stream.
            if (FileDesc != null && FileDesc.Stream != null)
                FileDesc.Stream.Dispose();
            throw;
        }
        finally
        {
            Log.Debug($"fs: <= Create '{FileName}' FileId: {FileDesc?.FileId} OpenCount: {FileDesc?.OpenCount}");
        }
    }

    /// <summary>
    /// Map keys are lower-cased; null passes through as null.
    /// </summary>
    private string FilenameForMap (string fn)
    {
        if (fn == null)
            return null;

        return fn.ToLower();
    }

    /// <summary>
    /// Must run under the same Map lock as Close's decrement-and-remove, so a descriptor cannot be
    /// found and revived after its count has reached zero.
    /// </summary>
    private bool TryOpenExisting (string FileName, out FileDesc FileDesc)
    {
        lock (Map)
        {
            if (!Map.TryGetValue(FilenameForMap(FileName), out FileDesc))
                return false;
            Interlocked.Increment(ref FileDesc.OpenCount);
            return true;
        }
    }

    /// <summary>
    /// Opens an existing path. A path already in Map reuses its FileDesc and only adds a count;
    /// otherwise the cache file is opened and a new descriptor is registered. Either path can be
    /// refused by OnOpenFileFilter.
    /// </summary>
    public override int Open (
        string FileName,
        uint CreateOptions,
        uint GrantedAccess,
        uint ReqDesiredAccess,
        uint ReqShareAccess,
        out Object FileNode0,
        out Object FileDesc0,
        out Fsp.Interop.FileInfo FileInfo,
        out String NormalizedName)
    {
        FileDesc FileDesc = null;
        FileNode FileNode = null;

        try
        {
            Log.Debug($"fs: => Open '{FileName}' CreateOptions: {CreateOptions}");

            NormalizedName = null;

            // The filter gets the access and share mode of the current host request, not the
            // ReqDesiredAccess and ReqShareAccess arguments.
            uint DesiredAccess = Host.GetOperationRequestDesiredAccess();
            uint ShareMode = Host.GetOperationRequestShareAccess();

            // TryOpenExisting has already counted this open, so every failure from here on has to
            // undo that increment.
            if (TryOpenExisting(FileName, out FileDesc))
            {
                FileNode = new FileNode(_fs);
                FileNode0 = FileNode;
                FileDesc0 = FileDesc;
                NormalizedName = FileDesc.FileSpec;
                Log.Debug($"fs: Open existing instance '{FileName}' fileId: {FileDesc.FileId} openCount: ({FileDesc?.OpenCount}) Share={ShareMode} DesiredAccess: {DesiredAccess} Granted: {GrantedAccess} ReqShare: {ReqShareAccess} ReqAccess: {ReqDesiredAccess}");
    

                // check open filter error
                if(_fs.OnOpenFileFilter != null)
                {
                    int status = 0;
                    // A nonzero status from the filter is treated as a Win32 error code;
                    // FileAttributes.Normal is always passed as the attribute value.
                    status = _fs.OnOpenFileFilter(FileDesc.cacheFile, FileDesc.cacheFile.CacheInfo, DesiredAccess, (uint)FileAttributes.Normal, ShareMode);
                    // open filter failed, undo open and return error
                    if (status != 0)
                    {
                        // Undoes the count added by TryOpenExisting, because the host will not
                        // call Close for a failed Open.
                        Interlocked.Decrement(ref FileDesc.OpenCount);
                        ThrowIoExceptionWithWin32(status);
                    }
                }

                return FileDesc.GetFileInfo(out FileInfo);
            }
            else
            {
                FileDesc = new FileDesc(_fs);
                Log.Debug($"fs: Open NEW '{FileName}' FileId: {FileDesc.FileId} Share={ShareMode}");
            }

            FileDesc.FileSpec = FileName;

            // The cache file is written straight into the new descriptor, which is not yet in Map,
            // so a failure here leaves no shared state behind.
            WDResult retval = _cacheManager.FileOpen(FileName, out FileDesc.cacheFile, CacheManager.OpenOptions.None);
            if (!retval.Success)
            {
                ThrowIoExceptionWithNtStatus(STATUS_OBJECT_NAME_NOT_FOUND);
            }

            // check open filter error
            if (_fs.OnOpenFileFilter != null)
            {
                long status = 0;
                // On this path the count has not been raised yet, so a refusal only needs to close
                // the cache file it just opened.
                status = _fs.OnOpenFileFilter(FileDesc.cacheFile, FileDesc.cacheFile.CacheInfo, DesiredAccess, (uint)FileAttributes.Normal, ShareMode);
                // open filter failed, undo open and return error
                if (status != 0)
                {
                    Log.Debug("fs: Open '" + FileName + "' OpenFilter failed, failing open");
                    // The cache file is closed and the field cleared before throwing, since no
                    // Close will follow a failed Open.
                    _cacheManager.FileClose(FileDesc.cacheFile);
                    FileDesc.cacheFile = null;
                    ThrowIoExceptionWithWin32((int)status);
                }
            }

            FileNode = new FileNode(_fs);
            FileDesc0 = FileDesc;
            FileNode0 = FileNode;

            // Counted only after every check has passed, so a new descriptor enters Map with
            // OpenCount 1.
            Interlocked.Increment(ref FileDesc.OpenCount);

            NormalizedName = FileDesc.FileSpec;
            // Two first opens of the same path that race can both reach this point; only the first
            // TryAdd wins, and the other descriptor is kept only by its own handle.
            Map.TryAdd(FilenameForMap(FileName), FileDesc);

            return FileDesc.GetFileInfo(out FileInfo);
        }
        catch (System.Exception ex)
        {
            Log.Debug($"fs:  Open '{FileName}' exception occured, error: {ex.Message} trace: {ex.StackTrace}");
            if (FileDesc != null && FileDesc.Stream != null)
                FileDesc.Stream.Dispose();
            throw;
        }
        finally
        {
            Log.Debug($"fs: <= Open '{FileName}' openCount: {FileDesc?.OpenCount} FileId: {FileDesc?.FileId} NodeId: {FileNode?.FileId}");
        }
    }

    /// <summary>
    /// Truncates an open file to zero length and updates its attributes, which is how WinFsp serves
    /// overwrite and supersede dispositions.
    /// </summary>
    public override int Overwrite (
        Object FileNode,
        Object FileDesc0,
        uint FileAttributes,
        bool ReplaceFileAttributes,
        ulong AllocationSize,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;
        
        Log.Debug("fs: Overwrite '" + FileDesc.FileSpec + "'");
        
        // With ReplaceFileAttributes the attributes become the given ones plus Archive. Otherwise
        // nonzero attributes are OR-ed into the current set plus Archive, and zero leaves them
        // unchanged.
        if (ReplaceFileAttributes)
            FileDesc.SetFileAttributes(FileAttributes | (uint)System.IO.FileAttributes.Archive);
        else if (0 != FileAttributes)
            FileDesc.SetFileAttributes(FileDesc.GetFileAttributes() | FileAttributes | (uint)System.IO.FileAttributes.Archive);

        // if SetEndOfFile fails, return access denied
        if (!FileDesc.cacheFile.SetEndOfFile(0))
        {
            Log.Debug("fs: Overwrite failed, return access denied");
            ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);

        }

        return FileDesc.GetFileInfo(out FileInfo);
    }

    /// <summary>
    /// Runs when a handle is closed by its user; it only acts when WinFsp sets the CleanupDelete
    /// flag.
    /// </summary>
    public override void Cleanup (
        Object FileNode,
        Object FileDesc0,
        string FileName,
        uint Flags)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        Log.Debug("fs: Cleanup '" + FileDesc.FileSpec + "'");
        
        if (0 != (Flags & CleanupDelete))
        {
            Log.Debug("fs: Cleanup and delete file '" + FileDesc.FileSpec + "'");
            // Deletes by the path stored on the cache file, so a rename handled by the cache
            // manager is reflected. A failure is thrown with the cache manager's error code as a
            // Win32 error.
            WDResult retVal = _cacheManager.FileDelete(FileDesc.cacheFile.FileSpec);
            if (!retVal.Success)
                ThrowIoExceptionWithWin32(retVal.ErrorCode);
        }
    }

    /// <summary>
    /// Releases one open. The shared descriptor is torn down only when the last open goes away,
    /// while the per-handle FileNode is cleaned up on every call.
    /// </summary>
    public override void Close (
        Object FileNode0,
        Object FileDesc0)
    
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;
        FileNode FileNode = (FileNode)FileNode0;

        int openCount = 0;
        try
        {
            Log.Debug($"fs: => Close '{FileDesc?.FileSpec}' FileId: {FileDesc?.FileId} OpenCount: {FileDesc?.OpenCount} NodeId: {FileNode?.FileId}");

            // Decrement and removal share the lock with TryOpenExisting, so an Open either finds
            // the entry before the count reaches zero or does not find it at all.
            lock (Map)
            {
                openCount = Interlocked.Decrement(ref FileDesc.OpenCount);
                if (openCount == 0)
                    Map.TryRemove(FilenameForMap(FileDesc.FileSpec), out _);
            }
            // The enumeration context belongs to the FileNode, which is per handle, so it is
            // released on every close and not only the last one.
            FileNode.EnumContext?.Dispose();
            FileNode.EnumContext = null;
            if (openCount == 0)
            {
                Log.Debug($"fs: Close '{FileDesc.FileSpec}' CLOSEFINAL openCount: {openCount} FileId: {FileDesc?.FileId}");

                // On the final close the steps run in order: close filter, stream disposal, cache
                // file close, then clearing the reference.
                if (_fs.OnCloseFileFilter != null)
                    _fs.OnCloseFileFilter(FileDesc.cacheFile.CacheInfo);

                if (FileDesc.Stream != null)
                {
                    Log.Debug("fs: Close '" + FileDesc.FileSpec + "' disposing of stream ...");
                    FileDesc.Stream.Dispose();
                }

                if (FileDesc.cacheFile != null)
                {
                    Log.Debug("fs: Close '" + FileDesc.FileSpec + "' closing cache file ...");
                    // Errors from closing the cache file are logged and swallowed, so the
                    // reference is still cleared and the Map removal already done stays in force.
                    try
                    {
                        _cacheManager.FileClose(FileDesc.cacheFile);
                    }
                    catch (Exception e)
                    {
                        Log.Debug($"fs: Close '{FileDesc?.FileSpec}' exception closing cache file, error: {e.Message} trace: {e.StackTrace}");
                    }
                }

                FileDesc.cacheFile = null;
            }
        }
        catch (System.Exception ex)
        {
            Log.Debug($"fs: Close '{FileDesc?.FileSpec}' exception: {ex.Message} {ex.StackTrace}");
            throw;
        }
        finally
        {
            Log.Debug($"fs: <= Close '{FileDesc?.FileSpec}' OpenCount: {FileDesc?.OpenCount} FileId: {FileDesc.FileId}");
        }
    }


    /// <summary>
    /// Reads through the descriptor's CacheFile into a managed buffer of Length bytes, then copies
    /// that buffer to the host's Buffer.
    /// </summary>
    public override int Read (
        Object FileNode,
        Object FileDesc0,
        IntPtr Buffer,
        ulong Offset,
        uint Length,
        out uint PBytesTransferred)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;
        CacheFile cacheFile = FileDesc.cacheFile;

        if (FileDesc.cacheFile == null)
            ThrowIoExceptionWithNtStatus(STATUS_INVALID_HANDLE);

        // A read starting at or past the end fails with end-of-file. For a 100-byte file, offset
        // 100 fails and offset 99 reads.
        if (Offset >= (ulong)FileDesc.cacheFile.CacheInfo.FileInfo.FileLength)
            ThrowIoExceptionWithNtStatus(STATUS_END_OF_FILE);

        // perform read
        byte[] b = new byte[Length];
        int bytesRead = 0;
        // A failed cache read is reported as access denied; a short read is allowed and shows up
        // in bytesRead.
        bool retVal = cacheFile.Read(b, (long)Offset, (int)Length, out bytesRead);
        if (!retVal)
            ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);

        // The count returned to the host is the number of bytes the cache actually read, which can
        // be less than Length near the end of the file.
        PBytesTransferred = (uint)bytesRead;
        Marshal.Copy(b, 0, Buffer, b.Length);
        return STATUS_SUCCESS;
    }

    #region FSP Methods
    /// <summary>
    /// Writes host data through the CacheFile. Constrained I/O may not extend the file, and
    /// WriteToEndOfFile appends at the current length.
    /// </summary>
    public override int Write (
        Object FileNode,
        Object FileDesc0,
        IntPtr Buffer,
        ulong Offset,
        uint Length,
        bool WriteToEndOfFile,
        bool ConstrainedIo,
        out uint PBytesTransferred,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        // Constrained writes are clipped to the current file length. A start at or past the end
        // writes nothing and succeeds with an empty FileInfo.
        if (ConstrainedIo)
        {
            if (Offset >= (ulong)FileDesc.cacheFile.CacheInfo.FileInfo.FileLength)
            {
                PBytesTransferred = 0;
                FileInfo = new Fsp.Interop.FileInfo();
                return STATUS_SUCCESS;
            }

            // Example: length 120, offset 100, Length 50 gives Length 20, so exactly the bytes up
            // to the end are written.
            if (Offset + Length > (ulong)FileDesc.cacheFile.CacheInfo.FileInfo.FileLength)
                Length = (uint)(FileDesc.cacheFile.CacheInfo.FileInfo.FileLength - (long)Offset);
        }

        // The possibly clipped Length decides how much is copied from the host buffer and written.
        byte[] bytes = new byte[Length];
        Marshal.Copy(Buffer, bytes, 0, bytes.Length);

        // With WriteToEndOfFile the Offset argument is ignored and the write lands at the cached
        // file length.
        long position = (long)Offset;
        if (WriteToEndOfFile)
            position = FileDesc.cacheFile.CacheInfo.FileInfo.FileLength;

        // A failed cache write is reported as access denied; on success the full byte count is
        // reported.
        if (!FileDesc.cacheFile.Write(bytes, position, bytes.Length))
            ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);

        PBytesTransferred = (uint)bytes.Length;
        return FileDesc.GetFileInfo(out FileInfo);
    }

    /// <summary>
    /// No data is flushed here. A null descriptor, used for a volume flush, returns an empty
    /// FileInfo, and otherwise the current info is returned.
    /// </summary>
    public override int Flush(
        Object FileNode,
        Object FileDesc0,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        // The host passes no descriptor when the whole volume is flushed.
        if (null == FileDesc)
        {
            FileInfo = new Fsp.Interop.FileInfo();
            return STATUS_SUCCESS;
        }

        return FileDesc.GetFileInfo(out FileInfo);
    }

    public override int GetFileInfo(
        Object FileNode,
        Object FileDesc0,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        return FileDesc.GetFileInfo(out FileInfo);
    }

    /// <summary>
    /// Refused on a read-only drive. Otherwise the values go to FileDesc.SetBasicInfo, where
    /// uint.MaxValue attributes and zero times mean "leave unchanged".
    /// </summary>
    public override int SetBasicInfo(
        Object FileNode,
        Object FileDesc0,
        uint FileAttributes,
        ulong CreationTime,
        ulong LastAccessTime,
        ulong LastWriteTime,
        ulong ChangeTime,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        if (_cacheManager.SiteParams.DriveReadOnly)
            ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);
        
        FileDesc.SetBasicInfo(FileAttributes, CreationTime, LastAccessTime, LastWriteTime);
        return FileDesc.GetFileInfo(out FileInfo);
    }

    /// <summary>
    /// Handles both end-of-file and allocation-size requests on the cache file.
    /// </summary>
    public override int SetFileSize(
        Object FileNode,
        Object FileDesc0,
        ulong NewSize,
        bool SetAllocationSize,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        // An end-of-file request always sets the size. An allocation request only takes effect
        // when it shrinks below the current length: with length 1000, an allocation of 4096 is
        // ignored and 512 truncates to 512.
        if (!SetAllocationSize || (ulong)FileDesc.cacheFile.CacheInfo.FileInfo.FileLength > NewSize)
        {
            if (!FileDesc.cacheFile.SetEndOfFile((long)NewSize))
                ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);
        }

        return FileDesc.GetFileInfo(out FileInfo);
    }

    /// <summary>
    /// Deletion is never refused here; the delete itself happens in Cleanup.
    /// </summary>
    public override int CanDelete(
        Object FileNode,
        Object FileDesc0,
        String FileName)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// Renames in the cache first, then moves the shared descriptor in Map to the new key so later
    /// opens and the final Close use the new name.
    /// </summary>
    public override int Rename(
        Object FileNode,
        Object FileDesc0,
        String FileName,
        String NewFileName,
        bool ReplaceIfExists)
    {
        Log.Debug($"fs: Rename '{FileName}' => '{NewFileName}' Replace: {ReplaceIfExists}");

        // Every failure from the cache manager, including an existing target when replacing is not
        // allowed, is reported as access denied.
        if (!_cacheManager.FileRename(FileName, NewFileName, ReplaceIfExists).IsSuccess)
            ThrowIoExceptionWithNtStatus(STATUS_ACCESS_DENIED);

        // Under the Map lock so the rekey cannot interleave with an open or close of either name.
        lock (Map)
        {
            FileDesc RenamedDesc;
            if (Map.TryRemove(FilenameForMap(FileName), out RenamedDesc))
            {
                RenamedDesc.FileSpec = NewFileName;
                // The indexer overwrites any entry already stored under the new name. FileSpec is
                // updated first so Close later removes the right key.
                Map[FilenameForMap(NewFileName)] = RenamedDesc;
            }
        }

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// Succeeds without filling SecurityDescriptor; the volume is mounted with PersistentAcls off.
    /// </summary>
    public override int GetSecurity(
            Object FileNode,
            Object FileDesc0,
            ref byte[] SecurityDescriptor)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// Accepts and discards every change, reporting success.
    /// </summary>
    public override int SetSecurity(
            Object FileNode,
            Object FileDesc0,
            System.Security.AccessControl.AccessControlSections Sections,
            byte[] SecurityDescriptor)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;

        return STATUS_SUCCESS;
    }

    /// <summary>
    /// One shared instance is enough because it holds no state.
    /// </summary>
    private static DirectoryEntryComparer _DirectoryEntryComparer = new DirectoryEntryComparer();

    /// <summary>
    /// Returns one directory entry per call. The first call on a handle builds a sorted listing in
    /// the FileNode; Context then holds the index of the next entry as a boxed int. Returns false
    /// when the listing is used up or on any error.
    /// </summary>
    public override bool ReadDirectoryEntry(
        Object FileNode0,
        Object FileDesc0,
        string Pattern,
        string Marker,
        ref Object Context,
        out string FileName,
        out Fsp.Interop.FileInfo FileInfo)
    {
        FileDesc FileDesc = (FileDesc)FileDesc0;
        FileNode FileNode = (FileNode)FileNode0;

        string fn = null;

        // Context is either null or the boxed int this method stored, so the cast only sees those
        // values.
        string contextStr = (Context != null ? $"{(int)Context}" : "null");
        Log.Debug($"fs: => ReadDirectoryEntry '{FileDesc?.FileSpec}' Pattern: {Pattern} FileId: {FileDesc?.FileId} openCount: {FileDesc?.OpenCount} NodeId: {FileNode?.FileId} Context: {contextStr} Marker: [{Marker}]");

        try
        {
            if( Pattern != null)
            {
                // Translates the DOS wildcards '<', '>' and '"' into '*', '?' and '.' before the
                // pattern is handed to the cache enumeration; a null pattern means every entry.
                Pattern = Pattern.Replace('<', '*').Replace('>', '?').Replace('"', '.');
            }
            else
            {
                Pattern = "*";
            }

            // The sorted listing is built once per handle and reused for every later call on that
            // handle, so each handle keeps the listing for its own search pattern.
            if (null == FileNode.WebDriveFileInfos)
            {
                if (Pattern != null)
                {
                    Pattern = Pattern.Replace('<', '*').Replace('>', '?').Replace('"', '.');
                }
                else
                {
                    Pattern = "*";
                }

                Log.Debug($"fs: ReadDirectoryEntry '{FileDesc.FileSpec}' OPEN ENUMERATION Context: {Context} EnumContext: {FileNode.EnumContext}");

                // Opened only while the listing is built and disposed in the finally below;
                // afterwards the listing lives only in FileNode.
                ICacheEnumerationContext enumContext;
                if (!FileDesc.cacheFile.GetDirectory().EnumerationOpen(Pattern, out enumContext))
                    ThrowIoExceptionWithNtStatus(STATUS_OBJECT_NAME_NOT_FOUND);

                // SortedList keeps the keys ordered and throws on a duplicate name; that exception
                // is caught below and ends the listing.
                SortedList Result = new SortedList();
                try
                {
                    WebDriveFileInfo webDriveFileInfo;

                    // The dot entries are added only when the descriptor holds a DirectoryInfo
                    // with a parent; a cache-backed descriptor has no DirInfo.
                    if (FileDesc.DirInfo != null && FileDesc.DirInfo.Parent != null)
                    {
                        Result.Add(".", new WebDriveFileInfo { FileName = ".", FileAttributes = FileAttributes.Directory });
                        Result.Add("..", new WebDriveFileInfo { FileName = "..", FileAttributes = FileAttributes.Directory });
                    }

                    // Dot entries coming from the cache are dropped, so they can never collide
                    // with the synthesized ones.
                    for (; null != (webDriveFileInfo = enumContext.ReadItem()); )
                        if (webDriveFileInfo.FileName != "." && webDriveFileInfo.FileName != "..")
                            Result.Add(webDriveFileInfo.FileName, webDriveFileInfo);
                }
                finally
                {
                    if (enumContext != null)
                        enumContext.Dispose();
                }

                Log.Debug("fs: ReadDirectoryEntry '" + FileDesc.FileSpec + "' enumeration read " + Result.Count + " entries");
                // Copied into an array so later calls can index entries and binary-search them by
                // name.
                FileNode.WebDriveFileInfos = new DictionaryEntry[Result.Count];
                Result.CopyTo(FileNode.WebDriveFileInfos, 0);
            }

            // With no Context this is the first call for this enumeration; it starts at index 0 or
            // just after Marker.
            if (null == Context)
            {
                int i = 0;

                if (null != Marker)
                {
                    // The comparer must order keys the same way the SortedList did, or the search
                    // lands in the wrong place.
                    i = Array.BinarySearch(FileNode.WebDriveFileInfos,
                        new DictionaryEntry(Marker, null), _DirectoryEntryComparer);
                    // Found: resume after it. Not found: resume at the insertion point. With keys
                    // ".", "..", "a", "c", marker "a" gives 3 and marker "b" gives ~(-4) = 3, so
                    // both return "c".
                    if (0 <= i)
                        i++;
                    else
                        i = ~i;
                }

                if (FileNode.WebDriveFileInfos.Length > i)
                {
                    // Context stores the index of the next entry. After returning index 3 of 4, it
                    // holds 4, and the next call returns false.
                    Context = i + 1;
                    fn = FileName = (String)FileNode.WebDriveFileInfos[i].Key;
                    FileDesc.GetFileInfoFromWebDriveFileInfo((WebDriveFileInfo)FileNode.WebDriveFileInfos[i].Value, out FileInfo);
                    return true;
                }
            }
            else
            {
                int i = (int)Context;
                if (FileNode.WebDriveFileInfos.Length > i)
                {
                    Context = i + 1;
                    fn = FileName = (String)FileNode.WebDriveFileInfos[i].Key;
                    FileDesc.GetFileInfoFromWebDriveFileInfo((WebDriveFileInfo)FileNode.WebDriveFileInfos[i].Value, out FileInfo);
                    return true;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Errors are only logged, so the caller sees the end of the listing rather than a
            // failure.
            Log.Debug($"fs: ReadDirectoryEntry '{FileDesc.FileSpec}' exception: {ex.Message} stack: {ex.StackTrace}");
        }
        finally
        {
            contextStr = (Context != null ? $"{(int)Context}" : "null");
            Log.Debug($"fs: <= ReadDirectoryEntry '{FileDesc?.FileSpec}' FileId: {FileDesc?.FileId} openCount: {FileDesc?.OpenCount} File: '{fn}' Index: {contextStr}");
        }

        // Both out values must be set on every exit; an empty FileInfo goes with false.
        FileName = null;
        FileInfo = new Fsp.Interop.FileInfo();
        return false;
    }
    #endregion


    #region Map management
    /// <summary>
    /// Per-handle state: a new one is made on every Create or Open, even when the FileDesc is
    /// shared.
    /// </summary>
    protected class FileNode
    {
        protected FileSystem _fs;

        public FileNode (FileSystem fs)
        {
            _fs = fs;
            // IDs come from the FileSystem counter and show up only in the log lines.
            FileId = fs.GetNextFileId();
        }
    
        public int FileId;
        public int Index;
        /// <summary>
        /// Disposed and cleared by every Close of this handle.
        /// </summary>
        public ICacheEnumerationContext EnumContext;
        /// <summary>
        /// The sorted listing from the first ReadDirectoryEntry call, as name to WebDriveFileInfo
        /// pairs. It is never rebuilt while the handle stays open.
        /// </summary>
        public DictionaryEntry[] WebDriveFileInfos;

    }

    /// <summary>
    /// Shared per path through Map. It is backed by a CacheFile, a FileStream or a DirectoryInfo,
    /// and each method picks its source by checking them in that order.
    /// </summary>
    protected class FileDesc
    {
        public FileDesc (FileSystem fs)
        {
            _fs = fs;
            FileId = fs.GetNextFileId();
        }
        public FileDesc (FileStream Stream, FileSystem fs)
        {
            _fs = fs;
            this.Stream = Stream;
        }
        public FileDesc (DirectoryInfo DirInfo, FileSystem fs)
        {
            _fs = fs;
            this.DirInfo = DirInfo;
        }

        /// <summary>
        /// Cleared by Close on the last open, and by Open when the open filter refuses a new
        /// descriptor.
        /// </summary>
        public CacheFile cacheFile;

        public FileStream Stream;
        public DirectoryInfo DirInfo;
        public DictionaryEntry[] FileSystemInfos;

        public string FileSpec;

    #region Test Properties

        protected FileSystem _fs;
        /// <summary>
        /// Changed only with Interlocked, and read as zero in Close to trigger the final teardown.
        /// </summary>
        public int OpenCount;
        public int FileId;

        #endregion

        /// <summary>
        /// ToFileTimeUtc throws for dates before 1601, for example DateTime.MinValue, in which case
        /// the current time is used.
        /// </summary>
        static ulong DateTimeToFileTime (DateTime dt)
        {
            try
            {
                return (UInt64)dt.ToFileTimeUtc();
            }
            catch (System.Exception)
            {
                return (UInt64)DateTime.UtcNow.ToFileTimeUtc();
            }
        }

        /// <summary>
        /// Fills FileInfo from a .NET FileSystemInfo; only a System.IO.FileInfo has a length, so
        /// directories report size 0.
        /// </summary>
        public static void GetFileInfoFromFileSystemInfo (FileSystemInfo Info, out Fsp.Interop.FileInfo FileInfo)
        {
            FileInfo.FileAttributes = (UInt32)Info.Attributes;
            FileInfo.ReparseTag = 0;
            FileInfo.FileSize = Info is System.IO.FileInfo? (UInt64)((System.IO.FileInfo)Info).Length: 0;
            // Rounds up to whole units: 5000 bytes gives (5000 + 4095) / 4096 * 4096 = 8192, and 0
            // stays 0.
            FileInfo.AllocationSize = (FileInfo.FileSize + ALLOCATION_UNIT - 1) / ALLOCATION_UNIT * ALLOCATION_UNIT;
            FileInfo.CreationTime = DateTimeToFileTime(Info.CreationTimeUtc);
            FileInfo.LastAccessTime = DateTimeToFileTime(Info.LastAccessTimeUtc);
            FileInfo.LastWriteTime = DateTimeToFileTime(Info.LastWriteTimeUtc);
            FileInfo.ChangeTime = FileInfo.LastWriteTime;
            FileInfo.IndexNumber = 0;
            FileInfo.HardLinks = 0;
        }

        /// <summary>
        /// Turns a cache directory entry into a WinFsp FileInfo; ChangeTime copies the modified
        /// time, since the cache entry holds no separate change time.
        /// </summary>
        public void GetFileInfoFromWebDriveFileInfo (WebDriveFileInfo Info, out Fsp.Interop.FileInfo FileInfo)
        {
       
            // Attributes pass through the FileSystem's ProcessFileAttributes, the same step
            // GetSecurityByName uses.
            FileInfo.FileAttributes = _fs.ProcessFileAttributes(Info);
            FileInfo.ReparseTag = 0;
            FileInfo.FileSize = (UInt64)(Info.IsDirectory ? 0 : Info.FileLength);
            FileInfo.AllocationSize = (FileInfo.FileSize + ALLOCATION_UNIT - 1) / ALLOCATION_UNIT * ALLOCATION_UNIT;
            FileInfo.CreationTime = DateTimeToFileTime(Info.CreationTime);
            FileInfo.LastAccessTime = DateTimeToFileTime(Info.LastAccessTime);
            FileInfo.LastWriteTime = DateTimeToFileTime(Info.LastModifiedTime);
            FileInfo.ChangeTime = FileInfo.LastWriteTime;
            FileInfo.IndexNumber = 0;
            FileInfo.HardLinks = 0;
        }

        /// <summary>
        /// Picks the source in a fixed order: the cache file if present, else the stream via the
        /// Win32 handle query, else the DirectoryInfo.
        /// </summary>
        public int GetFileInfo (out Fsp.Interop.FileInfo FileInfo)
        {
            try
            {
                if (cacheFile != null)
                {
                    GetFileInfoFromWebDriveFileInfo(cacheFile.CacheInfo.FileInfo, out FileInfo);
                } else if (Stream != null)
                {
                    BY_HANDLE_FILE_INFORMATION ByHandleFileInfo;
                    // A failed handle query becomes an IOException carrying the last Win32 error.
                    if (!GetFileInformationByHandle(Stream.SafeFileHandle.DangerousGetHandle(), out ByHandleFileInfo))
                        ThrowIoExceptionWithWin32(Marshal.GetLastWin32Error());

                    FileInfo.FileAttributes = ByHandleFileInfo.dwFileAttributes;
                    FileInfo.ReparseTag = 0;
                    FileInfo.FileSize = (UInt64)Stream.Length;
                    FileInfo.AllocationSize = (FileInfo.FileSize + ALLOCATION_UNIT - 1) / ALLOCATION_UNIT *
                        ALLOCATION_UNIT;
                    FileInfo.CreationTime = ByHandleFileInfo.ftCreationTime;
                    FileInfo.LastAccessTime = ByHandleFileInfo.ftLastAccessTime;
                    FileInfo.LastWriteTime = ByHandleFileInfo.ftLastWriteTime;
                    FileInfo.ChangeTime = FileInfo.LastWriteTime;
                    FileInfo.IndexNumber = 0;
                    FileInfo.HardLinks = 0;
                }
                else
                {
                    // Reached only when both cacheFile and Stream are null, so DirInfo must be set
                    // for this descriptor.
                    GetFileInfoFromFileSystemInfo(DirInfo, out FileInfo);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Pack = 4 stops the 64-bit time fields from being aligned to 8, so each lines up with the
        /// two-DWORD FILETIME of the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct BY_HANDLE_FILE_INFORMATION
        {
            public uint dwFileAttributes;
            public UInt64 ftCreationTime;
            public UInt64 ftLastAccessTime;
            public UInt64 ftLastWriteTime;
            public uint dwVolumeSerialNumber;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint nNumberOfLinks;
            public uint nFileIndexHigh;
            public uint nFileIndexLow;
        };

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetFileInformationByHandle(IntPtr hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        /// <summary>
        /// Mirrors the native FILE_BASIC_INFO: four 64-bit times, then the attribute word.
        /// </summary>
        struct FILE_BASIC_INFO
        {
          public UInt64 CreationTime;
          public UInt64 LastAccessTime;
          public UInt64 LastWriteTime;
          public UInt64 ChangeTime;
          public UInt32 FileAttributes;
        };

        /// <summary>
        /// Information class 0 passed with this structure is FileBasicInfo.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetFileInformationByHandle(IntPtr hFile, int FileInformationClass,
            ref FILE_BASIC_INFO lpFileInformation, UInt32 dwBufferSize);
        /// <summary>
        /// Writes attributes and times to whichever backing the descriptor has. An attribute value
        /// of uint.MaxValue and a time of 0 each leave that field unchanged.
        /// </summary>
        public void SetBasicInfo (uint FileAttributes, UInt64 CreationTime, UInt64 LastAccessTime, UInt64 LastWriteTime)
        {
            // an attribute value of 0 is invalid, clamp to the cache default
            if (FileAttributes == 0)
                FileAttributes = (uint)System.IO.FileAttributes.Normal;

            // if using cache, setting attributes is a different path than flat DB file system
            if (cacheFile != null)
            {
                // On a cache file the values are written straight into its CacheInfo.FileInfo
                // entry, with times converted from FILETIME to UTC DateTime.
                if (uint.MaxValue != FileAttributes)
                    cacheFile.CacheInfo.FileInfo.FileAttributes = (System.IO.FileAttributes)FileAttributes;
                if (0 != CreationTime)
                    cacheFile.CacheInfo.FileInfo.CreationTime = DateTime.FromFileTimeUtc((long)CreationTime);
                if (0 != LastAccessTime)
                    cacheFile.CacheInfo.FileInfo.LastAccessTime = DateTime.FromFileTimeUtc((long)LastAccessTime);
                if (0 != LastWriteTime)
                    cacheFile.CacheInfo.FileInfo.LastModifiedTime = DateTime.FromFileTimeUtc((long)LastWriteTime);
            } else if (null != Stream)
            {
                // Fields left at zero keep their current value in the native call, which matches
                // the skip rules used here.
                FILE_BASIC_INFO BasicInfo = new FILE_BASIC_INFO();
                if (uint.MaxValue != FileAttributes)
                    BasicInfo.FileAttributes = FileAttributes;
                if (0 != CreationTime)
                    BasicInfo.CreationTime = CreationTime;
                if (0 != LastAccessTime)
                    BasicInfo.LastAccessTime = LastAccessTime;
                if (0 != LastWriteTime)
                    BasicInfo.LastWriteTime = LastWriteTime;
                // Passes the handle with class 0 and the structure size; failure becomes an
                // IOException with the last Win32 error.
                if (!SetFileInformationByHandle(Stream.SafeFileHandle.DangerousGetHandle(), 0,
                    ref BasicInfo, (uint)Marshal.SizeOf(BasicInfo)))
                    ThrowIoExceptionWithWin32(Marshal.GetLastWin32Error());
            }
            else
            {
                // DirectoryInfo path: each property setter writes straight through to the file
                // system.
                if (uint.MaxValue != FileAttributes)
                    DirInfo.Attributes = (System.IO.FileAttributes)FileAttributes;
                if (0 != CreationTime)
                    DirInfo.CreationTimeUtc = DateTime.FromFileTimeUtc((long)CreationTime);
                if (0 != LastAccessTime)
                    DirInfo.LastAccessTimeUtc = DateTime.FromFileTimeUtc((long)LastAccessTime);
                if (0 != LastWriteTime)
                    DirInfo.LastWriteTimeUtc = DateTime.FromFileTimeUtc((long)LastWriteTime);
            }
        }

        /// <summary>
        /// Goes through GetFileInfo, so a cache file reports its attributes after
        /// ProcessFileAttributes.
        /// </summary>
        public UInt32 GetFileAttributes ()
        {
            Fsp.Interop.FileInfo FileInfo;
        
            GetFileInfo(out FileInfo);

            return FileInfo.FileAttributes;
        }
      
        /// <summary>
        /// Changes attributes only, since zero times are left untouched by SetBasicInfo.
        /// </summary>
        public void SetFileAttributes (UInt32 FileAttributes)
        {
            SetBasicInfo(FileAttributes, 0, 0, 0);
        }

        /// <summary>
        /// Reads the descriptor from the stream if there is one, otherwise from DirInfo.
        /// </summary>
        public byte[] GetSecurityDescriptor ()
        {
            if (null != Stream)
            {
                var Security = Stream.GetAccessControl();
                return Security.GetSecurityDescriptorBinaryForm();
            }
            else
            {
                var Security = DirInfo.GetAccessControl();
                return Security.GetSecurityDescriptorBinaryForm();
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool SetKernelObjectSecurity(IntPtr Handle, int SecurityInformation,
            [In] byte[] SecurityDescriptor);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool SetFileSecurityW(
            [MarshalAs(UnmanagedType.LPWStr)] string FileName, int SecurityInformation,
            [In] byte[] SecurityDescriptor);

        /// <summary>
        /// Converts the requested sections into the native SECURITY_INFORMATION bits, then applies
        /// the descriptor by handle or by path.
        /// </summary>
        public void SetSecurityDescriptor (AccessControlSections Sections, byte[] SecurityDescriptor)
        {
            // Example: Owner plus Access gives 1 | 4 = 5, so only the owner and DACL are written.
            int SecurityInformation = 0;
            if (0 != (Sections & AccessControlSections.Owner))
                SecurityInformation |= 1/*OWNER_SECURITY_INFORMATION*/;
            if (0 != (Sections & AccessControlSections.Group))
                SecurityInformation |= 2/*GROUP_SECURITY_INFORMATION*/;
            if (0 != (Sections & AccessControlSections.Access))
                SecurityInformation |= 4/*DACL_SECURITY_INFORMATION*/;
            if (0 != (Sections & AccessControlSections.Audit))
                SecurityInformation |= 8/*SACL_SECURITY_INFORMATION*/;

            // Open streams are updated through their handle; directories are updated by their full
            // path.
            if (null != Stream)
            {
                if (!SetKernelObjectSecurity(Stream.SafeFileHandle.DangerousGetHandle(), SecurityInformation,
                    SecurityDescriptor))
                    ThrowIoExceptionWithWin32(Marshal.GetLastWin32Error());
            }
            else
            {
                if (!SetFileSecurityW(DirInfo.FullName, SecurityInformation, SecurityDescriptor))
                    ThrowIoExceptionWithWin32(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// The bool is marshalled as one byte to match the native BOOLEAN field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct FILE_DISPOSITION_INFO
        {
            [MarshalAs(UnmanagedType.U1)]
            public bool DeleteFile;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetFileInformationByHandle(IntPtr hFile, int FileInformationClass,
            ref FILE_DISPOSITION_INFO lpFileInformation, UInt32 dwBufferSize);

        public void SetDisposition (bool Safe)
        {
        }

        /// <summary>
        /// With flag value 1 (MOVEFILE_REPLACE_EXISTING) an existing target is replaced; with 0 the
        /// move fails if the target exists.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool MoveFileExW(
            [MarshalAs(UnmanagedType.LPWStr)] string lpExistingFileName,
            [MarshalAs(UnmanagedType.LPWStr)] string lpNewFileName,
            UInt32 dwFlags);

        /// <summary>
        /// Renames a path on disk; a failure becomes an IOException with the last Win32 error.
        /// </summary>
        public static void Rename (string FileName, string NewFileName, bool ReplaceIfExists)
        {
            if (!MoveFileExW(FileName, NewFileName, ReplaceIfExists ? 1u : 0u))
                ThrowIoExceptionWithWin32(Marshal.GetLastWin32Error());
        }

#endregion
}

/// <summary>
/// Compares DictionaryEntry keys as strings for the Marker search in ReadDirectoryEntry.
/// </summary>
private class DirectoryEntryComparer: IComparer
    {
        public int Compare (Object x, Object y)
        {
            // String.Compare with no options is culture-aware and case-sensitive, the same order
            // SortedList's default comparer gives strings, so the binary search matches the sorted
            // listing.
            return String.Compare(
                (String)((DictionaryEntry)x).Key,
                (String)((DictionaryEntry)y).Key);
        }
    }
}
