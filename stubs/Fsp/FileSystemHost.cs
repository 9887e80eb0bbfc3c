// Stand-in for the WinFsp .NET layer's Fsp.FileSystemHost (WinFsp is a Windows file-system driver that
// can't be had here). Mount runs the file system's Init and creates the mount-point folder; Unmount
// removes it with whatever was put in it, as the mount point goes away with a real unmount. No driver
// sends file requests through it.
using System;
using System.IO;

namespace Fsp
{
    public class FileSystemHost
    {
        private FileSystemBase _fileSystem;
        private string _mountPoint;
        private bool _createdMountPoint;

        public FileSystemHost(FileSystemBase FileSystem)
        {
            _fileSystem = FileSystem;
        }

        public ushort SectorSize { get; set; }
        public ushort SectorsPerAllocationUnit { get; set; }
        public ushort MaxComponentLength { get; set; }
        public ulong VolumeCreationTime { get; set; }
        public uint VolumeSerialNumber { get; set; }
        public uint FileInfoTimeout { get; set; }
        public uint VolumeInfoTimeout { get; set; }
        public uint DirInfoTimeout { get; set; }
        public uint SecurityTimeout { get; set; }
        public uint StreamInfoTimeout { get; set; }
        public uint EaTimeout { get; set; }
        public bool CaseSensitiveSearch { get; set; }
        public bool CasePreservedNames { get; set; }
        public bool UnicodeOnDisk { get; set; }
        public bool PersistentAcls { get; set; }
        public bool ReparsePoints { get; set; }
        public bool ReparsePointsAccessCheck { get; set; }
        public bool PostCleanupWhenModifiedOnly { get; set; }
        public bool PassQueryDirectoryPattern { get; set; }
        public bool FlushAndPurgeOnCleanup { get; set; }
        public string Prefix { get; set; }
        public string FileSystemName { get; set; }

        /// <summary>
        /// Returns an NTSTATUS: the file system's Init result, or STATUS_ACCESS_DENIED/
        /// STATUS_OBJECT_NAME_COLLISION when the mount point can't be made. A null mount point
        /// mounts without a folder (reachable only by Prefix).
        /// </summary>
        public int Mount(string MountPoint, byte[] SecurityDescriptor = null, bool Synchronized = false, uint DebugLog = 0)
        {
            int status = _fileSystem.Init(this);
            if (status < 0)
                return status;

            _mountPoint = MountPoint;
            if (!string.IsNullOrEmpty(MountPoint))
            {
                if (File.Exists(MountPoint))
                    return FileSystemBase.STATUS_OBJECT_NAME_COLLISION;
                try
                {
                    _createdMountPoint = !Directory.Exists(MountPoint);
                    Directory.CreateDirectory(MountPoint);
                }
                catch (Exception)
                {
                    return FileSystemBase.STATUS_ACCESS_DENIED;
                }
            }
            return FileSystemBase.STATUS_SUCCESS;
        }

        public string MountPoint()
        {
            return _mountPoint ?? Prefix;
        }

        public void Unmount()
        {
            if (_createdMountPoint && Directory.Exists(_mountPoint))
            {
                try
                {
                    Directory.Delete(_mountPoint, true);
                }
                catch (IOException)
                {
                }
            }
            _createdMountPoint = false;
            _mountPoint = null;
        }

        /// <summary>
        /// The desired access of the request being served; with no driver there is none, so 0.
        /// </summary>
        public uint GetOperationRequestDesiredAccess() { return 0; }

        /// <summary>
        /// The share access of the request being served; with no driver there is none, so 0.
        /// </summary>
        public uint GetOperationRequestShareAccess() { return 0; }
    }
}
