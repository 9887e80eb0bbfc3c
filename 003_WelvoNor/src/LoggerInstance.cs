/*
 * Binds one subsystem to a shared Logger so callers can log without passing the subsystem each
 * time. Each method does nothing when no Logger was given; otherwise it forwards with _subSystem
 * and leaves filtering and tagging to Logger.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace WelvoNor
{
    public class LoggerInstance
    {
        /// <summary>
        /// Public and mutable; changing it redirects every later call.
        /// </summary>
        public Logger.SubSystem _subSystem;
        private Logger _logger;

        /// <summary>
        /// The All default passes any SystemsToLog mask, and its messages are tagged "[CM] "
        /// because Logger tests the CacheManager bit first.
        /// </summary>
        public LoggerInstance(Logger logger, Logger.SubSystem subSystem = Logger.SubSystem.All)
        {
            _logger = logger;
            _subSystem = subSystem;
        }

        public void Info(string logMessage)
        {
            if (_logger != null)
            {
                _logger.Info(_subSystem, logMessage);
            }
        }
        public void Verbose(string logMessage)
        {
            if (_logger != null)
            {
                _logger.Verbose(_subSystem, logMessage);
            }
        }
        public void Error(string error)
        {
            if (_logger != null)
            {
                _logger.Error(_subSystem, error);
            }
        }
        public void Error(string errorContext, Exception error)
        {
            if (_logger != null)
            {
                _logger.Error(_subSystem, errorContext, error);
            }
        }
        public void Error(string errorContext, Exception error, string additionalInfo)
        {
            if(_logger != null)
            {
                _logger.Error(_subSystem, errorContext, error, additionalInfo);
            }
        }
        public void Debug(string logMessage)
        {
            if(_logger != null)
            {
                _logger.Debug(_subSystem, logMessage);
            }
        }
    }
}
