/*
 * Maps the root DeviceConfiguration element of a device file for XmlSerializer: its deviceType
 * attribute plus two child sections, topology and parameters, each left null when its element is
 * absent.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "DeviceConfiguration", Namespace = "")]
    public class DeviceConfiguration
    {
        [XmlElementAttribute(ElementName = "TopologyInformation", Namespace = "")]
        public TopologyInformation TopologyInformation { get; set; }

        [XmlElementAttribute(ElementName = "ParameterConfiguration", Namespace = "")]
        public ParameterConfiguration ParameterConfiguration { get; set; }

        [XmlAttributeAttribute(AttributeName = "deviceType")]
        public string DeviceType { get; set; }
    }
}
