/*
 * Gives derived classes protected logging helpers that forward to an optional SrxLogger and do
 * nothing when none was supplied. An exception thrown by the logger is rethrown wrapped in a new
 * SrxErrorInfo. LogMsgTrap is the error path: it logs the exception and returns a SrxErrorInfo
 * built from it. A caller such as SrxProductRelease copies that into its own result with
 * SetErrors.
 */
using Newtonsoft.Json;

namespace ZalneTec.ErrorHandling
{
    public class SrxErrorHandler : SrxErrorInfo
    {
        [JsonIgnore] protected SrxLogger? _logger { get; set; }

        public SrxLogger? Logger => _logger;

        [JsonIgnore] protected readonly object _lock = new object();

        /// <summary>
        /// A null logger is allowed; every LogMsg helper then becomes a no-op.
        /// </summary>
        public SrxErrorHandler(SrxLogger? logger = null)
        {
            _logger = logger;
        }

        protected void LogMsgTrace(string sMessage)
        {
            try
            {
                if (_logger != null) _logger.LogMsgTrace(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        protected void LogMsgDebug(string sMessage)
        {
            try
            {
                if (_logger != null) _logger.LogMsgDebug(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        protected void LogMsgInfo(string sMessage)
        {
            try
            {
                if (_logger != null) _logger.LogMsgInfo(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        protected void LogMsgWarn(string sMessage)
        {
            try
            {
                if (_logger != null) _logger.LogMsgWarn(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        protected void LogMsgError(string sMessage)
        {
            try
            {
                if (_logger != null) _logger.LogMsgError(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }

        /// <summary>
        /// Returns the SrxErrorInfo even when no logger is set. It carries SR_E_EXCEPTION, with the
        /// exception's HResult and Message as the sub-error.
        /// </summary>
        protected SrxErrorInfo LogMsgTrap(Exception ex, string message = "")
        {
            try
            {
                // With message "retry" the logged text is "Exception: " plus ex.ToString(),
                // followed by "; Message: retry". An empty message adds no suffix.
                if (_logger != null) _logger.LogMsgTrap($"Exception: {ex}" + (!string.IsNullOrEmpty(message) ? "; Message: " + message : string.Empty));
            }
            catch (Exception ex1)
            {
                throw new SrxErrorInfo(ex1);
            }

            return new SrxErrorInfo(ex);
        }
    }
}
