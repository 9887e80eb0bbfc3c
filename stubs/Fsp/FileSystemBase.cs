// Stand-in for the WinFsp .NET layer's Fsp.FileSystemBase (WinFsp is a Windows file-system driver that
// can't be had here): the overridable operations a file system implements, the status constants and
// the status conversions. No driver calls these; a caller (a test) may call them directly.
using System;
using System.Security.AccessControl;

namespace Fsp
{
    public abstract class FileSystemBase
    {
        public const int STATUS_SUCCESS = 0;
        public const int STATUS_INVALID_HANDLE = unchecked((int)0xC0000008);
        public const int STATUS_INVALID_DEVICE_REQUEST = unchecked((int)0xC0000010);
        public const int STATUS_END_OF_FILE = unchecked((int)0xC0000011);
        public const int STATUS_ACCESS_DENIED = unchecked((int)0xC0000022);
        public const int STATUS_OBJECT_NAME_NOT_FOUND = unchecked((int)0xC0000034);
        public const int STATUS_OBJECT_NAME_COLLISION = unchecked((int)0xC0000035);
        public const int STATUS_OBJECT_PATH_NOT_FOUND = unchecked((int)0xC000003A);
        public const int STATUS_DIRECTORY_NOT_EMPTY = unchecked((int)0xC0000101);
        public const int STATUS_UNEXPECTED_IO_ERROR = unchecked((int)0xC00000E9);

        public const uint FILE_DIRECTORY_FILE = 0x00000001;
        public const uint CleanupDelete = 0x01;

        // Win32 error code <-> NTSTATUS for the codes a file system meets.
        private static readonly (uint Win32, int Status)[] StatusMap =
        {
            (0, STATUS_SUCCESS),
            (2, STATUS_OBJECT_NAME_NOT_FOUND),
            (3, STATUS_OBJECT_PATH_NOT_FOUND),
            (5, STATUS_ACCESS_DENIED),
            (6, STATUS_INVALID_HANDLE),
            (38, STATUS_END_OF_FILE),
            (80, STATUS_OBJECT_NAME_COLLISION),
            (145, STATUS_DIRECTORY_NOT_EMPTY),
            (183, STATUS_OBJECT_NAME_COLLISION),
        };

        public static int NtStatusFromWin32(uint Error)
        {
            foreach (var entry in StatusMap)
                if (entry.Win32 == Error)
                    return entry.Status;
            return STATUS_UNEXPECTED_IO_ERROR;
        }

        public static uint Win32FromNtStatus(int Status)
        {
            foreach (var entry in StatusMap)
                if (entry.Status == Status)
                    return entry.Win32;
            return 317; // ERROR_MR_MID_NOT_FOUND, as Windows gives for a status it can't map
        }

        public virtual int ExceptionHandler(Exception ex) { return STATUS_UNEXPECTED_IO_ERROR; }
        public virtual int Init(Object Host) { return STATUS_SUCCESS; }
        public virtual int GetVolumeInfo(out Interop.VolumeInfo VolumeInfo) { VolumeInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int GetSecurityByName(string FileName, out uint FileAttributes, ref byte[] SecurityDescriptor) { FileAttributes = 0; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int Create(string FileName, uint CreateOptions, uint GrantedAccess, uint FileAttributes, byte[] SecurityDescriptor, ulong AllocationSize,
            out Object FileNode, out Object FileDesc, out Interop.FileInfo FileInfo, out String NormalizedName)
        { FileNode = FileDesc = null; FileInfo = default; NormalizedName = null; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int Open(string FileName, uint CreateOptions, uint GrantedAccess, uint ReqDesiredAccess, uint ReqShareAccess,
            out Object FileNode, out Object FileDesc, out Interop.FileInfo FileInfo, out String NormalizedName)
        { FileNode = FileDesc = null; FileInfo = default; NormalizedName = null; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int Overwrite(Object FileNode, Object FileDesc, uint FileAttributes, bool ReplaceFileAttributes, ulong AllocationSize, out Interop.FileInfo FileInfo)
        { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual void Cleanup(Object FileNode, Object FileDesc, string FileName, uint Flags) { }
        public virtual void Close(Object FileNode, Object FileDesc) { }
        public virtual int Read(Object FileNode, Object FileDesc, IntPtr Buffer, ulong Offset, uint Length, out uint BytesTransferred)
        { BytesTransferred = 0; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int Write(Object FileNode, Object FileDesc, IntPtr Buffer, ulong Offset, uint Length, bool WriteToEndOfFile, bool ConstrainedIo,
            out uint BytesTransferred, out Interop.FileInfo FileInfo)
        { BytesTransferred = 0; FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int Flush(Object FileNode, Object FileDesc, out Interop.FileInfo FileInfo) { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int GetFileInfo(Object FileNode, Object FileDesc, out Interop.FileInfo FileInfo) { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int SetBasicInfo(Object FileNode, Object FileDesc, uint FileAttributes, ulong CreationTime, ulong LastAccessTime, ulong LastWriteTime, ulong ChangeTime,
            out Interop.FileInfo FileInfo)
        { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int SetFileSize(Object FileNode, Object FileDesc, ulong NewSize, bool SetAllocationSize, out Interop.FileInfo FileInfo)
        { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int CanDelete(Object FileNode, Object FileDesc, String FileName) { return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int Rename(Object FileNode, Object FileDesc, String FileName, String NewFileName, bool ReplaceIfExists) { return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int GetSecurity(Object FileNode, Object FileDesc, ref byte[] SecurityDescriptor) { return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual int SetSecurity(Object FileNode, Object FileDesc, AccessControlSections Sections, byte[] SecurityDescriptor) { return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual bool ReadDirectoryEntry(Object FileNode, Object FileDesc, string Pattern, string Marker, ref Object Context, out string FileName, out Interop.FileInfo FileInfo)
        { FileName = null; FileInfo = default; return false; }
    }
}
