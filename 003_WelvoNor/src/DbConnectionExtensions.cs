/*
 * Extension helpers that run a command text on a DbConnection and read possibly-NULL reader
 * columns. Each execute helper makes a new command from the connection and sets its text. The
 * scalar and non-query helpers also set a timeout in seconds, which defaults to 30. The generic
 * scalar helper goes through the private untyped one and casts the result.
 */
using System.Data.Common;

namespace WelvoNor
{
    public static class DbConnectionExtensions
    {
        public static int ExecuteNonQuery(this DbConnection connection, string commandText, int timeout = 30)
        {
            var command = connection.CreateCommand();
            command.CommandTimeout = timeout;
            command.CommandText = commandText;
            return command.ExecuteNonQuery();
        }

         public static T ExecuteScalar<T>(this DbConnection connection, string commandText, int timeout = 30)
        {
            // The cast unboxes directly, so T must match the stored type exactly; for example, a
            // boxed long cannot be read as int, and a null result fails for value types.
            return (T) connection.ExecuteScalar(commandText, timeout);
        }

         private static object ExecuteScalar(this DbConnection connection, string commandText, int timeout)
         {
             var command = connection.CreateCommand();
             command.CommandTimeout = timeout;
             command.CommandText = commandText;
             return command.ExecuteScalar();
         }

         public static string SafeGetString(this DbDataReader reader, int colIndex)
         {
             // A NULL column yields an empty string instead of the exception GetString would
             // raise.
             if (!reader.IsDBNull(colIndex))
                 return reader.GetString(colIndex);
             return string.Empty;
         }

         public static int SafeGetInt32(this DbDataReader reader, int colIndex)
         {
             // NULL reads as 0, so a stored zero and a NULL look the same to callers.
             if (!reader.IsDBNull(colIndex))
                 return reader.GetInt32(colIndex);
             return 0;
         }

        public static DbDataReader ExecuteReader(this DbConnection connection, string commandText)
        {
           // No CommandTimeout is set here, so the command keeps its default timeout.
           var command = connection.CreateCommand();
           command.CommandText = commandText;
           return command.ExecuteReader();
        }
    }
}
