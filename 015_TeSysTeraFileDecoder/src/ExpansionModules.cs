/*
 * Collects the modules under ExpansionModules; XmlElement on the list maps each repeated
 * ExpansionModule child, with no extra wrapper, to one item.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "ExpansionModules", Namespace = "")]
    public class ExpansionModules
    {
        [XmlElementAttribute(ElementName = "ExpansionModule", Namespace = "")]
        public List<ExpansionModule> ExpansionModule { get; set; }
    }
}
