namespace DALLATRA.Proxy.Interfaces
{
    /// <summary>
    /// The default enum values rank verbosity as None 0, Error 1 and All 2.
    /// </summary>
    public enum LogLevel{ None, Error, All};

    public interface IModbusLoggerProxy
    {
        void LogMessage(int level, string message);
        LogLevel GetLogLevel();
    }
}
