using System;
using Newtonsoft.Json;

namespace ZalneTec.ErrorHandling
{

    /// <summary>
    /// Base for components that log through an optional SrxLogger. With no logger, every logging
    /// helper does nothing, and LogMsgTrap still returns its result.
    /// </summary>
    public class SrxErrorHandler : SrxErrorInfo
    {
        /// <summary>
        /// Kept out of JSON so that serializing the error info does not pull in the logger or the
        /// lock.
        /// </summary>
        [JsonIgnore]
        protected SrxLogger _logger { get; set; }

        public SrxLogger Logger => _logger;

        [JsonIgnore]
        protected readonly object _lock = new();

        public SrxErrorHandler(SrxLogger logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Helper function to provide for debug-level logging
        /// </summary>
        /// <param name="sMessage"></param>
        protected void LogMsgTrace(string sMessage)
        {
            // A failure inside the logger is rethrown wrapped in SrxErrorInfo. The same holds for
            // every helper below, so callers only ever see that one exception type from logging.
            try
            {
                _logger?.LogMsgTrace(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }
        /// <summary>
        /// Helper function to provide for debug-level logging
        /// </summary>
        /// <param name="sMessage"></param>
        protected void LogMsgDebug(string sMessage)
        {
            try
            {
                _logger?.LogMsgDebug(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }
        /// <summary>
        /// Helper function to provide for info-level logging
        /// </summary>
        /// <param name="sMessage"></param>
        protected void LogMsgInfo(string sMessage)
        {
            try
            {
                _logger?.LogMsgInfo(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }
        /// <summary>
        /// Helper function to provide for warn-level logging
        /// </summary>
        /// <param name="sMessage"></param>

        protected void LogMsgWarn(string sMessage)
        {
            try
            {
                _logger?.LogMsgWarn(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }
        /// <summary>
        /// Helper function to provide for error-level logging
        /// </summary>
        /// <param name="sMessage"></param>

        protected void LogMsgError(string sMessage)
        {
            try
            {
                _logger?.LogMsgError(sMessage);
            }
            catch (Exception ex)
            {
                throw new SrxErrorInfo(ex);
            }
        }
        /// <summary>
        /// Helper function to provide for trap-level logging. When using this method, the Srx structured error
        /// is assumed to be SR_E_TRAPPED
        /// </summary>
        /// <param name="sMessage"></param>
        protected SrxErrorInfo LogMsgTrap(Exception ex, string message = "")
        {

            // Unlike the other helpers, the trapped exception is returned, not thrown. Only a
            // failure of the logger itself throws.
            try
            {
                // {ex} uses Exception.ToString(), so the type, message and stack trace are logged.
                // The message part is appended only when it is non-empty.
                _logger?.LogMsgTrap($"Exception: {ex}" + (!string.IsNullOrEmpty(message) ? "; Message: " + message : string.Empty));
            }
            catch (Exception ex2)
            {
                throw new SrxErrorInfo(ex2);
            }
            return new SrxErrorInfo(ex);
        }
    }
}
