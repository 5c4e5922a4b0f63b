/*
 * Groups the hardware layout of a device: one main module, one sensor module and the expansion
 * module list, each a wrapper around its info element and null when absent.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName="TopologyInformation", Namespace="")]
    public class TopologyInformation
    {
        [XmlElementAttribute(ElementName="MainModule", Namespace="")]
        public MainModule MainModule { get; set; }

        [XmlElementAttribute(ElementName="SensorModule", Namespace="")]
        public SensorModule SensorModule { get; set; }

        [XmlElementAttribute(ElementName="ExpansionModules", Namespace="")]
        public ExpansionModules ExpansionModules { get; set; }
    }
}
