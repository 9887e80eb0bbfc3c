/*
 * Container for counts of open files and folders plus a list of per-entry records; the list starts
 * empty rather than null.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;

namespace WelvoNor.CacheSystem
{
    public class CacheOpenFileState
    {
        public int OpenFileCount { get; set; }
        public int OpenFolderCount { get; set; }
        public List<CacheOpenFileInfo> OpenFileList { get; set; } = new List<CacheOpenFileInfo>();
    }
}
