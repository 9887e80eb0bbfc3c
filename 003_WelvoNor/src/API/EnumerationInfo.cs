/*
 * Carries one directory-enumeration step between a caller and WebDriveAPI.EnumDirectory: the mask
 * and restart flag in, the persisted enumeration context, and the found entry's name, times, size
 * and attributes out.
 */
using WelvoNor.CacheSystem;
using System;

namespace WelvoNor.API
{
    public class EnumerationInfo
    {
        public FileSystem.DirectoryEnumerationContext EnumContext;
        public string Mask;
        public bool Restart;
        public bool FileFound;
        public string FileName;
        public DateTime CreationTime;
        public DateTime LastAccessTime;
        public DateTime LastWriteTime;
        public DateTime ChangeTime;
        public UInt64 FileSize;
        public UInt64 FileId;
        public UInt32 FileAttributes;
    }
}
