/*
 * Carries the reference and firmwareVersion attributes of the main module as raw strings; an
 * absent attribute leaves its property null.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "MainModuleInfo", Namespace = "")]
    public class MainModuleInfo
    {
        [XmlAttributeAttribute(AttributeName = "reference")]
        public string Reference { get; set; }

        [XmlAttributeAttribute(AttributeName = "firmwareVersion")]
        public string FirmwareVersion { get; set; }
    }
}
