/*
 * Wraps the SensorModule element so its single SensorModuleInfo child deserializes into the
 * SensorModuleInfo property.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "SensorModule", Namespace = "")]
    public class SensorModule
    {
        [XmlElementAttribute(ElementName = "SensorModuleInfo", Namespace = "")]
        public SensorModuleInfo SensorModuleInfo { get; set; }
    }
}
