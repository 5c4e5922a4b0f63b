// Stand-in for the Modbus master library used by 016/020: the request status codes, numbered as
// 016's ErrCode. PORT_FAILURE (a failed link, IOException) is ErrCode.NETOBJ_CONNECTION_RESETED,
// the code 020's ModbusIpMasterProxy treats as a lost connection.
namespace SchneiderElectric.ModbusStack
{
    public enum StatusCode
    {
        REQ_SUCCESS = 0,
        REQUEST_ERROR = 1,
        REQUEST_TIMEOUT = 3,
        INCONSISTENT_OPERATION = 6,
        TRANSPORT_ERROR = 8,
        REQUEST_EXCEPTION = 9,
        PORT_FAILURE = 10
    }
}
