/*
 * Builds a named query parameter for a requested database type; only Sqlite produces a
 * SqliteParameter, and any other type returns null.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace WelvoNor
{
    public class ParameterHelper
    {
        public DbParameter GetParameter(string parameterName, object value, DbConnetionType databaseType)
        {
            switch (databaseType)
            {
                case DbConnetionType.Sqlite:
                    return new SqliteParameter{ParameterName = parameterName, Value = value};
                default:
                    return null;
            }
        }
    }
}
