using SchneiderElectric.ModbusStack.Utility;
using DALLATRA.Proxy.Interfaces;

namespace DALLATRA.Proxy
{
    /// <summary>
    /// ModbusLogger is used for logging the Modbus Request/ Response with the help of IModbusLogger
    /// </summary>
    public class ModbusLogger : IModbusLogger
    {
        private IModbusLoggerProxy _modbusLoggerProxy;
        private LogLevel _logLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusLogger"/> class.
        /// </summary>
        /// <param name="modbusLoggerProxy">IModbusLoggerProxy implementation object is set as Modbus Logger</param>
        public ModbusLogger(IModbusLoggerProxy modbusLoggerProxy)
        {
            // The level is read once here, so later changes at the host are not seen by this
            // instance. With a null proxy it keeps the enum default, and the Log methods call the
            // proxy without a null check.
            _modbusLoggerProxy = modbusLoggerProxy;
            if (_modbusLoggerProxy != null)
            {
                _logLevel = _modbusLoggerProxy.GetLogLevel();
            }
        }

        public TraceEventTypes TraceEventType { get; set; }

        /// <summary>
        /// Logs the given message as critical.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="args">Format arguments (not used).</param>
        public void LogCritical(string message, params object[] args)
        {
            if (IsCriticalEnabled())
            {
                // Critical and error both go out as Error, while warning, information and verbose
                // go out as Trace.
                _modbusLoggerProxy.LogMessage((int)LogLevel.Error, message);
            }
        }

        /// <summary>
        /// Logs the given message as an error.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="args">Format arguments (not used).</param>
        public void LogError(string message, params object[] args)
        {
            if (IsErrorEnabled())
            {
                _modbusLoggerProxy.LogMessage((int)LogLevel.Error, message);
            }
        }

        /// <summary>
        /// Logs the given message as a warning.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="args">Format arguments (not used).</param>
        public void LogWarning(string message, params object[] args)
        {
            if (IsWarningEnabled())
            {
                _modbusLoggerProxy.LogMessage((int)LogLevel.Trace, message);
            }
        }

        /// <summary>
        /// Logs the given message as informational.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="args">Format arguments (not used).</param>
        public void LogInformation(string message, params object[] args)
        {
            if (IsInformationEnabled())
            {
                _modbusLoggerProxy.LogMessage((int)LogLevel.Trace, message);
            }
        }

        /// <summary>
        /// Logs the given message as verbose.
        /// </summary>
        /// <param name="message">The log message.</param>
        /// <param name="args">Format arguments (not used).</param>
        public void LogVerbose(string message, params object[] args)
        {
            if (IsVerboseEnabled())
            {
                _modbusLoggerProxy.LogMessage((int)LogLevel.Trace, message);
            }
        }

        /// <summary>
        /// IsTracingEnabled
        /// </summary>
        /// <returns>Returns whether the tracing is enabled or not for the passed logger</returns>
        public bool IsTracingEnabled()
        {
            return _logLevel == LogLevel.Trace;
        }

        /// <summary>
        /// Indicates whether a message should be logged as critical.
        /// </summary>
        /// <returns><c>true</c> if critical messages are logged; otherwise, <c>false</c>.</returns>
        public bool IsCriticalEnabled()
        {
            // A numeric comparison: enabled for Error and for every level with a larger numeric
            // value.
            return (int)(_logLevel) >= (int)LogLevel.Error;
        }

        /// <summary>
        /// Indicates whether a message should be logged as error.
        /// </summary>
        /// <returns><c>true</c> if error messages are logged; otherwise, <c>false</c>.</returns>
        public bool IsErrorEnabled()
        {
            return (int)(_logLevel) >= (int)LogLevel.Error;
        }

        /// <summary>
        /// Indicates whether a message should be logged as warning.
        /// </summary>
        /// <returns><c>true</c> if warning messages are logged; otherwise, <c>false</c>.</returns>
        public bool IsWarningEnabled()
        {
            // Warning, information and verbose need the level to be exactly Trace.
            return _logLevel == LogLevel.Trace;
        }

        /// <summary>
        /// Indicates whether a message should be logged as information.
        /// </summary>
        /// <returns><c>true</c> if informational messages are logged; otherwise, <c>false</c>.</returns>
        public bool IsInformationEnabled()
        {
            return _logLevel == LogLevel.Trace;
        }

        /// <summary>
        /// Indicates whether a message should be logged for verbose.
        /// </summary>
        /// <returns><c>true</c> if a message be logged for verbose; otherwise, <c>false</c>.</returns>
        public bool IsVerboseEnabled()
        {
            return _logLevel == LogLevel.Trace;
        }
    }
}
