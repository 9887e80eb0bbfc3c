using System;
using WelvoNor;

namespace ZalneTec.Utils
{
    /// <summary>
    /// Writes the session log of an Ftp or Sftp client to the connector's log. The user's logging
    /// level sets how much of it is written: Errors keeps only errors, Debug keeps every entry.
    /// </summary>
    public class GarratroRebexLogWriter : Rebex.ILogWriter
    {
        private readonly LoggerInstance _log;

        public GarratroRebexLogWriter(LoggerInstance log, LogLevel loggingLevel)
        {
            _log = log;
            Level = loggingLevel == LogLevel.Errors ? Rebex.LogLevel.Error
                  : loggingLevel == LogLevel.Verbose ? Rebex.LogLevel.Debug
                  : loggingLevel == LogLevel.Debug ? Rebex.LogLevel.Verbose
                  : Rebex.LogLevel.Info;
        }

        public Rebex.LogLevel Level { get; set; }

        public void Write(Rebex.LogLevel level, Type objectType, int objectId, string area, string message)
        {
            if (level < Level)
                return;
            string line = $"{objectType?.Name}({objectId}) {area}: {message}";
            if (level >= Rebex.LogLevel.Error)
                _log.Error(line);
            else if (level >= Rebex.LogLevel.Info)
                _log.Info(line);
            else
                _log.Verbose(line);
        }
    }
}
