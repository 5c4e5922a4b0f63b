/*
 * A data contract carrying a device's name, reference, firmware version and image.
 */
using System.Runtime.Serialization;

namespace ExternalApplicationModel
{
    [DataContract]
    public class DeviceInformation
    {
        [DataMember()]
        public string DeviceName { get; set; }
        [DataMember()]
        public string DeviceReference { get; set; }
        [DataMember()]
        public string DeviceFirmwareVersion { get; set; }
        /// <summary>
        /// Raw bytes, so the image format is not fixed by this type.
        /// </summary>
        [DataMember()]
        public byte[] DeviceImage { get; set; }
    }
}
