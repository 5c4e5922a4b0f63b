// Stand-in for the Modbus master library used by 016/020: connection results, numbered as 016's
// ErrCode (and as 020's doc comments give them).
namespace SchneiderElectric.ModbusStack.Utility
{
    public enum ModbusReturnValue
    {
        Success = 0,
        Exception = 1,
        NotConnected = 4,
        ConnectionFailed = 5,
        InvalidTimeout = 6,
        InvalidConfig = 6
    }
}
