/*
 * Bundles one device's details with both TCP and serial settings in a single data contract.
 */
using System.Runtime.Serialization;

namespace ExternalApplicationModel
{
    [DataContract()]
    public class CommonCommunicationModel
    {
        /// <summary>
        /// A plain string, so nothing here links its value to which protocol property is filled.
        /// </summary>
        [DataMember()]
        public string CurrentProtocol { get; set; }

        [DataMember()]
        public DeviceInformation DeviceInformation { get; set; }

        [DataMember()]
        public TcpCommunicationProtocol TcpProtocol { get; set; }

        [DataMember()]
        public SerialCommunicationProtocol SerialProtocol { get; set; }
    }
}
