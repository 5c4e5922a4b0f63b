/*
 * Numeric result codes for proxy operations, numbered 0 to 11, where success is 0 and every other
 * state, pending included, is non-zero.
 */
namespace DALLATRA.Proxy.Interfaces
{
    public static class ErrCode
    {
        /// <summary>
        /// NETOBJ_BASE shares the value 0 with NETOBJ_SUCCESS, so one switch statement cannot use
        /// both as case labels.
        /// </summary>
        public const int NETOBJ_BASE = 0;
        public const int NETOBJ_SUCCESS = 0;
        public const int NETOBJ_ERROR = 1;
        public const int NETOBJ_PENDING = 2;
        public const int NETOBJ_TIMEOUT = 3;
        public const int NETOBJ_NO_CONNECTION_ERROR = 4;
        public const int NETOBJ_CONNECTION_ERROR = 5;
        public const int NETOBJ_INCORRECT_PARAMETER = 6;
        public const int NETOBJ_MAX_RETRY = 7;
        public const int NETOBJ_INVALID_FRAME = 8;
        public const int NETOBJ_MODBUS_EXCEPTION = 9;
        public const int NETOBJ_CONNECTION_RESETED = 10;
        public const int NETOBJ_BAD_DATAGRAM = 11;
    }
}
