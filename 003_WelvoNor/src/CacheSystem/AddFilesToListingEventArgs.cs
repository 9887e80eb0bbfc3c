/*
 * Event data that gives a handler the folder, directory and stream writer for a listing, with a
 * settable cancel flag.
 */
using System;

namespace WelvoNor.CacheSystem
{
    public class AddFilesToListingEventArgs:EventArgs
    {

        public long FolderId { set; get; }

        public DirListWriteFileInfo OnWriteFileInfo;

        public CacheDirectoryStreamWriter StreamWriter { set; get; }

        public bool Cancel { set; get; }

        public CacheDirectory Directory { set; get; }
    }

}
