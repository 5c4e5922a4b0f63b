/*
 * Wraps the MainModule element so its single MainModuleInfo child deserializes into the
 * MainModuleInfo property.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "MainModule", Namespace = "")]
    public class MainModule
    {
        [XmlElementAttribute(ElementName = "MainModuleInfo", Namespace = "")]
        public MainModuleInfo MainModuleInfo { get; set; }
    }
}
