// Stand-in for the Rebex logging types (Rebex.LogLevel, Rebex.ILogWriter, Rebex.LogWriterBase) that the
// Ftp and Sftp stand-ins write their session log to; the program's own log writer implements them.
using System;

namespace Rebex
{
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 10000,
        Info = 20000,
        Error = 30000,
        Off = 1000000,
    }

    public interface ILogWriter
    {
        LogLevel Level { get; set; }

        void Write(LogLevel level, Type objectType, int objectId, string area, string message);
    }

    /// <summary>
    /// Formats each entry as one line and hands it to WriteMessage; entries below Level are dropped.
    /// </summary>
    public abstract class LogWriterBase : ILogWriter
    {
        public LogLevel Level { get; set; } = LogLevel.Info;

        protected abstract void WriteMessage(string message);

        public virtual void Write(LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (level < Level)
                return;
            WriteMessage($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {objectType?.Name}({objectId}) {area}: {message}");
        }
    }

    /// <summary>Writes one entry to a writer when one is set, at the writer's own level.</summary>
    internal static class LogHelper
    {
        private static int lastId;

        internal static int NextId()
        {
            return System.Threading.Interlocked.Increment(ref lastId);
        }

        internal static void Write(ILogWriter writer, LogLevel level, Type type, int id, string area, string message)
        {
            if (writer != null && level >= writer.Level)
                writer.Write(level, type, id, area, message);
        }
    }
}
