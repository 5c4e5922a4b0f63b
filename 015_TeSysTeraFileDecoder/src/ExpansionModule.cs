/*
 * Wraps one ExpansionModule element so its single ExpansionModuleInfo child deserializes into the
 * ExpansionModuleInfo property.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "ExpansionModule", Namespace = "")]
    public class ExpansionModule
    {
        [XmlElementAttribute(ElementName = "ExpansionModuleInfo", Namespace = "")]
        public ExpansionModuleInfo ExpansionModuleInfo { get; set; }
    }
}
