/*
 * Serializable TCP settings: an address-family mode plus an IP address and a lookup address, both
 * kept as strings.
 */
using System.Runtime.Serialization;

namespace ExternalApplicationModel
{
    [DataContract()]
    public class TcpCommunicationProtocol
    {
        public enum TcpMode
        {
            IPv4,
            IPv6
        }

        [DataMember()]
        public TcpMode CurrentTcpMode { get; set; }

        /// <summary>
        /// Kept as text, and nothing here checks it against CurrentTcpMode.
        /// </summary>
        [DataMember()]
        public string IpAddress { get; set; }

        [DataMember()]
        public string LookUpAddress { get; set; }
    }
}
