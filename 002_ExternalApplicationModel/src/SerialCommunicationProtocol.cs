/*
 * Serializable serial-line settings: port, baud rate, framing, parity and a Modbus address, with
 * nested enums limiting the framing choices.
 */
using System.Runtime.Serialization;

namespace ExternalApplicationModel
{
    [DataContract()]
    public class SerialCommunicationProtocol
    {
        public enum DataBit
        {
            /// <summary>
            /// Each value equals its data bit count, so casting RTU to int gives 8 and casting
            /// ASCII gives 7.
            /// </summary>
            RTU = 8,
            ASCII = 7
        }

        public enum StopBit
        {
            /// <summary>
            /// The values are implicit and follow declaration order, from 0 to 2.
            /// </summary>
            OneStopBit,
            TwoStopBits,
            OnePointFiveStopBits
        }

        public enum SerialParity
        {
            Even,
            Odd,
            None
        }

        [DataMember()]
        public string ComPort { get; set; }

        [DataMember()]
        public int BaudRate { get; set; }

        [DataMember()]
        public DataBit DataBits { get; set; }
        [DataMember()]
        public StopBit StopBits { get; set; }
        /// <summary>
        /// Stored as a byte, so the address can only range from 0 to 255.
        /// </summary>
        [DataMember()]
        public byte ModbusAddress { get; set; }
        [DataMember()]
        public SerialParity CurrentSerialParity { get; set; }
    }
}
