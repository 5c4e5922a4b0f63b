/*
 * Carries the reference and firmwareVersion attributes of the sensor module as strings, in the
 * same shape as the main module's info.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "SensorModuleInfo", Namespace = "")]
    public class SensorModuleInfo
    {
        [XmlAttributeAttribute(AttributeName = "reference")]
        public string Reference { get; set; }

        [XmlAttributeAttribute(AttributeName = "firmwareVersion")]
        public string FirmwareVersion { get; set; }
    }
}
