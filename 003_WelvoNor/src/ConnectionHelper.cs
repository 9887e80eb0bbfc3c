/*
 * Creates a database connection for a requested backend type; only the Sqlite case yields a
 * connection, and any other type returns null.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;


namespace WelvoNor
{
    public class ConnectionHelper
    {
        public DbConnection GetDbConnection(string connectionString, DbConnetionType type)
        {
            switch (type)
            {
                case DbConnetionType.Sqlite:
                    return new SqliteConnection(connectionString);
                default:
                    return null;
            }
        }
    }
}
