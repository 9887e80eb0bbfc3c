/*
 * Copies every row of the Files table into a new, uniquely named temporary table on the given
 * connection, then reads that copy back one row at a time as WebDriveFileInfo objects.
 */
using System.Data.Common;
using System.Net.Security;

namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// A cache enumeration context providing simple and direct database query capabilities.
    /// </summary>
    public class CacheEnumerationContextSelect : ICacheEnumerationContext
    {
        private CacheDatabaseContext _context;
        private DbDataReader _reader;
        public CacheEnumerationContextSelect(CacheDatabaseContext context)
        {
            _context = context;

            var tag = Guid.NewGuid();

            var tableName = "Temp-" + tag.ToString();
            // The dashes in Temp-<guid> all become underscores, giving Temp_<guid>, so the name
            // can be used unquoted in the SQL.
            tableName = tableName.Replace("-", "_");

            var sql = String.Format("CREATE TEMPORARY TABLE {0} AS SELECT * FROM Files;", tableName);

            _context.Connection.ExecuteNonQuery(sql);

            sql = String.Format("SELECT * FROM {0};", tableName);
            _reader = context.Connection.ExecuteReader(sql);
        }
        // ICacheEnumerationContext
        public void Dispose()
        {
            _context.Dispose();
            _reader?.Dispose();
        }
        public WebDriveFileInfo? ReadItem()
        {
            if (_reader == null)
                return null;

            // Each Read call moves to the next row; once the rows run out, null is returned, just
            // as when there is no reader.
            if (_reader.Read())
            {
                var item = new WebDriveFileInfo();
                item.FromReader(_reader);
                return item;
            }

            return null;
        }
    }
}
