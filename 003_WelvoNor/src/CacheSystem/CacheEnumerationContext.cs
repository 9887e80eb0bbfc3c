using System.Data.Common;

namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// A cache enumeration context providing complex database query capabilities.
    /// </summary>
    public class CacheEnumerationContext : ICacheEnumerationContext
    {
        private CacheDirectory Directory { get; set; } = null;
        private CacheDatabaseContext Context { get; set; } = null;
        private CacheDirectoryStreamReader Reader { get; set; } = null;
        /// <summary>
        /// The constructor opens a database context for <paramref name="theDirectory"/> and obtains a stream
        /// reader from <see cref="CacheDirectory.GetStreamListFiles(string)"/> using <paramref name="queryString"/>.
        /// A <see cref="WebDriveFileInfo"/> instance is returned for each <see cref="ReadItem()"/> call.
        /// </summary>
        /// <param name="theDirectory">The directory who's simple wildcard is to be searched.</param>
        /// <param name="queryString">The optional query used to filter the listed files.</param>
        public CacheEnumerationContext(CacheDirectory theDirectory, string? queryString = null)
        {
            Directory = theDirectory;
            // The database context is opened before the reader is requested, and it stays open for
            // the whole enumeration.
            Context = Directory.GetDatabaseContext();
            // A null query string asks for the unfiltered listing.
            Reader = Directory.GetStreamListFiles(queryString);
        }
        // ICacheEnumerationContext
        public WebDriveFileInfo? ReadItem() => Reader.ReadItem();
        /// <summary>
        /// Dispose closes only the database context; the reader reference is dropped without being
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            Directory = null;
            Reader = null;
            // Context must be non-null here, so Dispose is not safe to call twice after the
            // context has been released.
            Context.Dispose();
        }
    }
}
