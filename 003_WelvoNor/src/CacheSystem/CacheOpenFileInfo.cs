/*
 * Data record for one open entry: name, type text, reference count and parent folder.
 */
using System;

namespace WelvoNor.CacheSystem
{
    public class CacheOpenFileInfo
    {
        public string FileName { get; set; }
        public string Type { get; set; }
        public int RefCounter { get; set; }
        public string ParentFolder { get; set; }
    }
}
