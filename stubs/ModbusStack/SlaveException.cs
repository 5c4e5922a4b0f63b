// Stand-in for the Modbus master library used by 016/020: the exception raised when a device
// answers a typed request with an exception reply (function code | 0x80, exception code).
using System;

namespace SchneiderElectric.ModbusStack
{
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base(string.Format("Modbus exception reply to function {0}: code {1}", functionCode, slaveExceptionCode))
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }
}
