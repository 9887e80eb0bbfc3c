/*
 * Borrows a SQLite connection from a pool and opens it on construction, then closes it and hands
 * it back on Dispose, so each context must be disposed to return its connection.
 */
using Microsoft.Data.Sqlite;
using BRADETO.Shared;
using System;

namespace WelvoNor.CacheSystem
{
    public class CacheDatabaseContext:IDisposable
    {
        public SqliteConnection Connection { get; }

        public SqliteTransaction Transaction { get; set; }

        ObjectPool<SqliteConnection> _pool;
        public CacheDatabaseContext(ObjectPool<SqliteConnection> pool)
        {
            _pool = pool;
            // A null pool leaves Connection null and makes Dispose do nothing.
            if (pool == null)
            {
                return;
            }
            Connection = _pool.GetObject();
            Connection.Open();
        }

        public void Dispose()
        {
            if (_pool == null)
            {
                return;
            }
            Connection.Close();
            _pool.PutObject(Connection);
        }
    }
}
