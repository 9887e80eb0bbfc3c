using WelvoNor.Connectors;

namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// A utility class for writing items to the local <see cref="CacheSystem"/> cache.
    /// </summary>
    public class CacheDirectoryStreamWriter
    {
        /// <summary>
        /// A method used to handle write items.
        /// </summary>
        /// <param name="TableName">The database cache table name to write to.</param>
        /// <param name="items">The directory results to write to the specified DB <see cref="CacheSystem"/> cache table.</param>
        /// <param name="lastRowId">The last temporary directory cache database table row ID written to.</param>
        /// <returns>True - success, False - error.</returns>
        public delegate bool OnWriteItems(string TableName,
                List<WebDriveFileInfo> items, ref long lastRowId);
        public OnWriteItems writeItems;
        /// <summary>
        /// Holds the last row ID across flushes, and the delegate advances it by reference, so each
        /// batch can continue from where the previous one stopped.
        /// </summary>
        private long _lastRowId = 0L;
        public string TableName { get; set; }
        /// <summary>
        /// Buffer size that triggers a flush; at the default of 1000, the thousandth buffered item
        /// causes a write.
        /// </summary>
        public int MaxItemsToCache { get; set; } = 1000;
        /// <summary>
        /// Counts every item ever written, not just the ones still buffered, and is never reset by
        /// a flush.
        /// </summary>
        public int ItemWriteCount { get; set; } = 0;
        List<WebDriveFileInfo> itemList = new List<WebDriveFileInfo>();
        public CacheDirectoryStreamWriter(string tableName)
        {
            this.TableName = tableName;
        }
        public void WriteItem(ConnectorFileInfo item)
        {
            WriteItem(new WebDriveFileInfo(item));
        }
        public void WriteItem(WebDriveFileInfo item)
        {
            itemList.Add(item);
            // Counted before any flush, so the total includes items that are still buffered and
            // unwritten.
            ItemWriteCount++;
            if (itemList.Count >= MaxItemsToCache)
                FlushItems();
        }
        /// <summary>
        /// Call once after the last item, or any partial batch smaller than the limit is never
        /// written.
        /// </summary>
        public void FlushItems()
        {
            if (itemList.Count > 0)
            {
                // The returned success flag is ignored, so the buffer is cleared even when the
                // write reports an error.
                writeItems.Invoke(TableName, itemList, ref _lastRowId);
                itemList.Clear();
            }
        }
    }
}
