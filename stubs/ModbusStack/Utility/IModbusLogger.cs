// Stand-in for the Modbus master library used by 016/020: the logger the masters write to
// (020's ModbusLogger implements it). The masters log each frame sent and received as verbose,
// exception replies as warnings and failed exchanges as errors.
namespace SchneiderElectric.ModbusStack.Utility
{
    public enum TraceEventTypes
    {
        Critical,
        Error,
        Warning,
        Information,
        Verbose
    }

    public interface IModbusLogger
    {
        TraceEventTypes TraceEventType { get; set; }

        void LogCritical(string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogWarning(string message, params object[] args);
        void LogInformation(string message, params object[] args);
        void LogVerbose(string message, params object[] args);

        bool IsTracingEnabled();
        bool IsCriticalEnabled();
        bool IsErrorEnabled();
        bool IsWarningEnabled();
        bool IsInformationEnabled();
        bool IsVerboseEnabled();
    }
}
