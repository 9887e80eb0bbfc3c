// Stand-in for the WinFsp .NET layer's Fsp.Interop types (WinFsp is a Windows file-system driver that
// can't be had here): the FileInfo and VolumeInfo records the file system fills in.
namespace Fsp.Interop
{
    public struct FileInfo
    {
        public uint FileAttributes;
        public uint ReparseTag;
        public ulong AllocationSize;
        public ulong FileSize;
        public ulong CreationTime;
        public ulong LastAccessTime;
        public ulong LastWriteTime;
        public ulong ChangeTime;
        public ulong IndexNumber;
        public uint HardLinks;
    }

    public struct VolumeInfo
    {
        public ulong TotalSize;
        public ulong FreeSize;
    }
}
