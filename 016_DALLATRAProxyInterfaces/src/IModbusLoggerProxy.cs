namespace DALLATRA.Proxy.Interfaces
{
    /// <summary>
    /// The default enum values rank verbosity as None 0, Error 1 and All 2. Trace is All under
    /// the name the logger uses for the level that logs all.
    /// </summary>
    public enum LogLevel{ None, Error, All, Trace = All};

    public interface IModbusLoggerProxy
    {
        void LogMessage(int level, string message);
        LogLevel GetLogLevel();
    }
}
