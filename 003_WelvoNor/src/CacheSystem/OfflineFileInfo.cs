/*
 * Holds a file spec, directory and subdirectory flags, an integer flag set and a metadata string,
 * with no behaviour of its own.
 */
using System;
using System.Data.SqlTypes;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace WelvoNor.CacheSystem
{
    public class OfflineFileInfo
    {
        public string FileSpec { get; set; }
        public bool IsDirectory { get; set; }
        public bool IncludeSubdirectories { get; set; }
        public int Flags { get; set; }
        public string Metadata { get; set; }
    }
}
