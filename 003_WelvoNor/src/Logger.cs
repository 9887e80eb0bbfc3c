/*
 * Wraps an NLog logger with a subsystem bitmask filter and a verbosity level. The file-name
 * constructor builds an NLog file target and installs it as the global configuration; the other
 * constructor adopts an existing NLog logger. The level methods tag messages by subsystem and
 * write to the console and/or file according to LogToConsole and LogToFile. Both flags start off
 * false, so nothing is written until a caller enables one. SetupExceptionHandling hooks
 * process-wide handlers that send unhandled exceptions to the file.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using NLog;
using NLog.Config;
using NLog.Targets;

namespace WelvoNor
{
    public class Logger
    {
        /// <summary>
        /// The values are ordered so that Verbose and Debug can be compared against Level with
        /// &lt;. Debugging is an alias with the same value as Debug.
        /// </summary>
        public enum LogLevel
        {
            None = 0,
            Error,
            Info,
            Verbose,
            Debug,
            Debugging = Debug
        }

        /// <summary>
        /// Bit flags: a message passes when its bits overlap SystemsToLog, and All sets every bit.
        /// </summary>
        public enum SubSystem : UInt32
        {
            None = 0,
            All = 0xFFFFFFFF,
            CacheManager = 0x00000001,
            Database = 0x00000002,
            Connector = 0x00000004,
            FileSystem = 0x00000008,
            Volume = 0x00000010,
        }


        private NLog.Logger logger = null;

        public LogLevel Level { get; set; }
        public bool TraceWindowOutput { get; set; }
        public bool LogToFile { get; set; }
        public bool LogToConsole { get; set; }

        public SubSystem SystemsToLog;

        public Logger(SubSystem subSystem, NLog.Logger theLogger)
        {
            logger = theLogger;
            SystemsToLog = subSystem;
        }

        /// <summary>
        /// Uses NLog's global LogManager, so building another Logger this way replaces the
        /// configuration for every NLog logger in the process.
        /// </summary>
        public Logger(string LogFileName, SubSystem subSystem = SubSystem.All, Boolean logArchiveOnStartup = false)
        {
            SystemsToLog = subSystem;
            TraceWindowOutput = true;
            LogToFile = false;

            if (logger == null)
            {
                var config = new LoggingConfiguration();
                var fileTarget = new NLog.Targets.FileTarget();
                config.AddTarget("file", fileTarget);

                fileTarget.FileName = LogFileName;
                fileTarget.Layout = "${longdate} [${threadid:padding=3}] ${message} ${exception:format=tostring}";
                fileTarget.DeleteOldFileOnStartup = false;
                fileTarget.ArchiveOldFileOnStartup = logArchiveOnStartup;
                // Files roll over once they pass 102400000 bytes, and at most three archives are
                // kept.
                fileTarget.ArchiveAboveSize = 102400000;        // 100MB
                fileTarget.KeepFileOpen = true;
                fileTarget.MaxArchiveFiles = 3;

                // Output is UTF-16 with a byte-order mark.
                fileTarget.Encoding = Encoding.Unicode;
                fileTarget.WriteBom = true;

                // NLog 6 numbers archives in sequence (file_01, file_02, ...) and MaxArchiveFiles
                // drops the oldest, which keeps the same bounded set of archives.
                fileTarget.ArchiveSuffixFormat = "_{0:00}";

                // Routes every NLog logger name at Debug or above to the file, so the level and
                // subsystem filtering is done by this class.
                var rule1 = new LoggingRule("*", NLog.LogLevel.Debug, fileTarget);
                config.LoggingRules.Add(rule1);

                LogManager.Configuration = config;
                logger = LogManager.GetLogger("WebDrive");
            }
        }

        public void Error(SubSystem subSystem, string logMessage)
        {
            // filter by system and log if something found
            if ((subSystem & this.SystemsToLog) == 0) return;
            // Error and Info check only the subsystem mask and not Level, so they are written at
            // any level, including None.
            this.Error(SubSystemTag(subSystem) + logMessage);
        }

        public void Error(string error)
        {
            if (LogToConsole)
            {
                Console.WriteLine($"{error}");
            }
            if (LogToFile)
            {
                logger.Error(error);
            }
        }

        /// <summary>
        /// The exception overloads skip the SystemsToLog check and build a tagged message from the
        /// exception's Message text. They pass the exception itself to NLog so the file gets the
        /// full trace.
        /// </summary>
        public void Error(SubSystem subSystem, string errorContext, Exception error)
        {
            string tag = SubSystemTag(subSystem);
            string strMessage = $"{tag} error: {errorContext} {error.Message} ";

            if (LogToConsole)
            {
                Console.WriteLine($"{strMessage}");
            }
            if (LogToFile)
            {
                logger.Error(error, strMessage);

            }
        }

        public void Error(SubSystem subSystem, string errorContext, Exception error, string additionalInfo)
        {
            string tag = SubSystemTag(subSystem);
            string strMessage = $"{tag} error: {errorContext} {error.Message} {additionalInfo}";

            if (LogToConsole)
            {
                Console.WriteLine($"{strMessage}");
            }
            if (LogToFile)
            {
                logger.Error(error, strMessage);
            }
        }

        /// <summary>
        /// Returns the tag of the first matching bit in the fixed order CM, DB, CN, FS, VM. For
        /// example, Database|Connector gives "[DB] ", All gives "[CM] " and None gives "[XX] ".
        /// </summary>
        private string SubSystemTag(SubSystem subSystem)
        {
            if ((subSystem & SubSystem.CacheManager) == SubSystem.CacheManager)
                return "[CM] ";
            if ((subSystem & SubSystem.Database) == SubSystem.Database)
                return "[DB] ";
            if ((subSystem & SubSystem.Connector) == SubSystem.Connector)
                return "[CN] ";
            if ((subSystem & SubSystem.FileSystem) == SubSystem.FileSystem)
                return "[FS] ";
            if ((subSystem & SubSystem.Volume) == SubSystem.Volume)
                return "[VM] ";
            return "[XX] ";
        }

        public void Info(SubSystem subSystem, string logMessage)
        {
            // filter by system and log if something found
            if ((subSystem & this.SystemsToLog) == 0) return;
            this.Info(SubSystemTag(subSystem) + logMessage);
        }

        public void Info(string logMessage)
        {
            if (LogToConsole)
            {
                Console.WriteLine($"{logMessage}");
            }

            if (LogToFile)
            {
                logger.Info(logMessage);
            }
        }

        public void Verbose(SubSystem subSystem, string logMessage)
        {
            // filter by system and log if something found
            if ((subSystem & this.SystemsToLog) == 0) return;
            this.Verbose(SubSystemTag(subSystem) + logMessage);
        }

        public void Verbose(string logMessage)
        {
            // Verbose requires Level to be Verbose or Debug, and it is written to NLog at Info
            // level.
            if (this.Level < LogLevel.Verbose)
                return;

            if (LogToConsole)
            {
                Console.WriteLine($"{logMessage}");
            }
            if(LogToFile)
            {
                logger.Info(logMessage);
            }
        }

        /// <summary>
        /// Unlike the other subsystem overloads, this one ignores SystemsToLog, and its console
        /// line carries no tag.
        /// </summary>
        public void Debug(SubSystem subSystem, string logMessage)
        {
            if (this.Level < LogLevel.Debug)
                return;

            if (LogToConsole)
            {
                Console.WriteLine($"{logMessage}");
            }
            if (LogToFile)
            {
                logger.Debug(SubSystemTag(subSystem) + logMessage);
            }
        }

        /// <summary>
        /// Each call adds another pair of handlers, so repeated calls log each event more than
        /// once.
        /// </summary>
        public void SetupExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");

            TaskScheduler.UnobservedTaskException += (s, e) =>
                LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
        }

        /// <summary>
        /// The default message names the source. When the assembly name can be read, it is replaced
        /// by the assembly name and version. The exception is logged in finally either way, but
        /// only if LogToFile is set.
        /// </summary>
        void LogUnhandledException(Exception exception, string source)
        {
            string message = "Unhandled exception (" + source + ")";
            try
            {
                var assemblyName = Assembly.GetExecutingAssembly().GetName();
                message = string.Format("Unhandled exception in {0} v{1}", assemblyName.Name, assemblyName.Version);
            }
            catch (Exception ex)
            {
                if(LogToFile)
                {
                    logger.Error(ex, "Exception in LogUnhandledException");
                }
            }
            finally
            {
                if (LogToFile)
                {
                    logger.Error(exception, message);
                }
            }
        }
    }
}
