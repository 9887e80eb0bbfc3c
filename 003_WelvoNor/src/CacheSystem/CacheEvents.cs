/*
 * Plain event-argument holders: two carry a file spec, and FileInfoEventArgs carries a file's
 * name, ID, kind, lengths when opened and closed, and flags for database removal and pending
 * flushes.
 */
namespace WelvoNor.CacheSystem
{
    public class ValidateEventArgs
    {
        public string FileSpec { get; set; }
    }

    public class FileUpdateEventArgs
    {
        public string FileSpec { get; set; }
    }

    public class FileInfoEventArgs
    {
        public string FileName { get; set; }
        public long FileId { get; set; } = 0;
        public bool RemovedFromDatabase { get; set; } = true;
        public bool IsFile { get; set; }
        public long FileLengthWhenOpened { get; set; }
        public long FileLengthWhenClosed { get; set; }
        public bool FlushPending { get; set; }
    }
}
