/*
 * Wraps NLog for the rest of the library. The constructor installs a new global configuration with
 * file, console, debugger and syslog targets that all accept Trace and above, then takes a logger
 * for this class. LogFileName and Config later find those targets by name in the current
 * configuration and edit them. They then call ReconfigExistingLoggers so existing loggers pick up
 * the change. The per-level methods forward to NLog, and most of them rethrow failures wrapped in
 * SrxErrorInfo.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using System.Text;


namespace ZalneTec.ErrorHandling
{
    public class SrxLogger
    {
        /// <summary>
        /// Order matters, because LogMsgTrace and LogMsgDebug compare logLevel with &lt;=. Trap is
        /// 6, so 5 has no name, and LogMsg sends it to Info.
        /// </summary>
        public enum LogLevel
        {
            Trace,
            Debug,
            Info,
            Warning,
            Error,
            Trap = 6
        };

        private Logger _logger;

        public Logger NLogger
        {
            get
            {
                return _logger;
            }
        }

        /// <summary>
        /// Threshold read only by LogMsgTrace and LogMsgDebug. The constructor sets Trace, so both
        /// levels are written until it is raised.
        /// </summary>
        public LogLevel logLevel;

        private string _logFileName = "";

        /// <summary>
        /// A value whose last segment is empty, such as "logs/", is treated as a directory: it is
        /// created if missing, and the file is named from the current local time as
        /// yyyyMMdd-HHmmss.log. Any other value becomes the FileLogger path as given.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return _logFileName;
            }
            set
            {
                _logFileName = value;

                // reconfigure NLog
                if (LogManager.Configuration != null)
                {
                    Target ftGood = (FileTarget)LogManager.Configuration.FindTargetByName("FileLogger");
                    var ftWrapper = ftGood as WrapperTargetBase;
                    var ft = ftWrapper != null ? ftWrapper.WrappedTarget as FileTarget : ftGood as FileTarget;

                    // If the configuration has no FileLogger target nothing is changed, but
                    // existing loggers are still reconfigured.
                    if (ft != null)
                    {
                        if (String.IsNullOrEmpty(Path.GetFileName(_logFileName)))
                        {
                            try
                            {
                                // If the log file name isn't specified, but the directory exists,
                                // an exception will be thrown. Catch and ignore it.
                                // Create the directories if it doesn't exist.
                                if (!Directory.Exists(Path.GetFullPath(_logFileName)))
                                    Directory.CreateDirectory(Path.GetFullPath(_logFileName));
                            }
                            catch (Exception) { }

                            string fileName = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                            string fullPath = Path.Combine(Path.GetFullPath(_logFileName), fileName + ".log");

                            // Written before FileName changes, so this line still goes to the
                            // previous file.
                            _logger.Info($"Logger reconfigured: New logfile will be: {fullPath}");
                            ft.FileName = fullPath;
                        }
                        else
                        {
                            ft.FileName = _logFileName;
                        }
                    }
                }

                // apply changes
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Unicode writes UTF-16 with a BOM. Otherwise ASCII is used, and characters outside it are
        /// not kept. Disabling syslog clears its address instead of removing the target.
        /// </summary>
        public void Config(bool unicodeFormat, bool sysLogEnabled, string sysLogHost = "localhost", ushort sysLogPort = 514)
        {
            // Any failure here is swallowed and skips the remaining edits, such as a null
            // configuration or a target of another type making a cast throw. Loggers are still
            // reconfigured below.
            try
            {
                var ft = (FileTarget)LogManager.Configuration.FindTargetByName("FileLogger");
                if (ft != null)
                {
                    ft.Encoding = unicodeFormat ? Encoding.Unicode : Encoding.ASCII;
                    ft.WriteBom = unicodeFormat ? true : false;
                }

                var st = (SyslogTarget)LogManager.Configuration.FindTargetByName("SysLogLogger");
                if (st != null)
                {
                    var sysTarget = st;

                    if (sysLogEnabled)
                    {
                        sysTarget.Address = $"udp://{sysLogHost}:{sysLogPort}";
                    }
                    else
                    {
                        sysTarget.Address = string.Empty;
                    }
                }
            }
            catch (Exception) { }

            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// an NLog wrapper
        /// </summary>
        public SrxLogger()
        {
            logLevel = LogLevel.Trace;

            if (this._logger == null)
            {
                try
                {
                    // Only the date is in the default file name, so loggers created on the same
                    // day write to the same file in the temp directory.
                    var dtStr = DateTime.Now.ToString("yyyyMMdd");

                    var consoleTarget = new ConsoleTarget();
                    consoleTarget.Layout = "${message}";

                    var debuggerTarget = new DebuggerTarget();
                    debuggerTarget.Layout = "${message}";

                    // Syslog starts enabled, sending to the local machine on UDP 514; Config can
                    // retarget it or clear the address.
                    var sysLogTarget = new SyslogTarget();
                    sysLogTarget.SyslogMessage = "${message}";
                    sysLogTarget.Address = "udp://127.0.0.1:514";

                    var fileTarget = new FileTarget();
                    fileTarget.FileName = Path.Combine(System.IO.Path.GetTempPath(), "srxLogger_" + dtStr + ".log") ;
                    fileTarget.Layout = "${message}";

                    // Rules for console and file
                    var config = new LoggingConfiguration();

                    config.AddTarget("FileLogger", fileTarget);
                    // Every target gets a catch-all rule from Trace up, so level filtering is left
                    // to logLevel and the per-level methods.
                    config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, fileTarget));

                    config.AddTarget("ConsoleLogger", consoleTarget);
                    config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, consoleTarget));

                    // Microsoft stuff
                    var logRule = new LoggingRule("Microsoft.*", NLog.LogLevel.Warn, consoleTarget);
                    // Rules are checked in the order added, so Microsoft.* events have already
                    // matched the file and console rules. Marking this rule Final keeps matching
                    // events from reaching the debugger and syslog rules added after it.
                    logRule.Final = true;
                    config.LoggingRules.Add(logRule);

                    config.AddTarget("DebugLogger", debuggerTarget);
                    config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, debuggerTarget));

                    config.AddTarget("SysLogLogger", sysLogTarget);
                    config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, sysLogTarget));

                    // Replaces the process-wide NLog configuration. A later SrxLogger instance
                    // replaces this one's targets, and LogFileName and Config edit whichever
                    // configuration is current.
                    LogManager.Configuration = config;

                    // The logger is named after this class, so the Microsoft.* rule never matches
                    // its own messages.
                    _logger = LogManager.GetCurrentClassLogger();
                }
                catch (Exception ex)
                {
                    throw new SrxErrorInfo(ex);
                }
            }
        }

        /// <summary>
        /// Only Trap uses ex; values outside the named levels fall to Info.
        /// </summary>
        public void LogMsg(LogLevel ll, string s, Exception ex = null)
        {
            switch (ll)
            {
                case LogLevel.Trace:
                    LogMsgTrace(s);
                    break;
                case LogLevel.Debug:
                    LogMsgDebug(s);
                    break;
                case LogLevel.Info:
                    LogMsgInfo(s);
                    break;
                case LogLevel.Warning:
                    LogMsgWarn(s);
                    break;
                case LogLevel.Error:
                    LogMsgError(s);
                    break;
                case LogLevel.Trap:
                    LogMsgTrap(s, ex);
                    break;
                default:
                    LogMsgInfo(s);
                    break;
            }
        }

        public void LogMsgTrace(string s)
        {
            try
            {
                // Written only when logLevel is Trace. With logLevel Debug (1), Trace (0) is
                // dropped because 1 <= 0 fails, while Debug passes since 1 <= 1.
                if (this.logLevel <= LogLevel.Trace) _logger.Trace(s);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        public void LogMsgDebug(string s)
        {
            try
            {
                if (this.logLevel <= LogLevel.Debug) _logger.Debug(s);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        public void LogMsgInfo(string s)
        {
            try
            {
                // Not gated by logLevel; Info, Warn, Error and Fatal are always passed to NLog.
                _logger.Info(s);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        public void LogMsgWarn(string s)
        {
            try
            {
                _logger.Warn(s);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        public void LogMsgError(string s)
        {
            try
            {
                _logger.Error(s);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        /// <summary>
        /// Log Fatal and return exception
        /// </summary>
        /// <param name="s"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        public Exception LogMsgTrap(string s, Exception? ex = null)
        {
            try
            {
                if (ex != null)
                {
                    // Appends only ex.Message, so "save failed" with message "disk full" becomes
                    // "save failed; Exception: disk full".
                    s += ("; Exception: " + ex.Message);
                }

                _logger.Fatal(s);
            }
            catch (Exception)
            {
                // Unlike the other methods, a logging failure here is rethrown unchanged rather
                // than wrapped.
                throw;
            }

            // Returns ex as passed, or null when none was given.
            return ex;
        }
    }
}
