using System;
using System.Globalization;

namespace ModbusServices
{
    /// <summary>
    /// The byte helpers and hex conversion of FileManagerProtocol.Utilities, plus the conversion of
    /// request arguments to a 16-bit value.
    /// </summary>
    public class Utilities : FileManagerProtocol.Utilities
    {
        /// <summary>
        /// Takes a boxed number or a decimal string, e.g. 3240, (ushort)3240 or "9001".
        /// </summary>
        public static ushort ConvertIntoUShort(object value)
        {
            return Convert.ToUInt16(value, CultureInfo.InvariantCulture);
        }
    }
}
