/*
 * Lists the Parameter elements found directly under ParameterConfiguration, one item per repeated
 * element, in document order.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName="ParameterConfiguration", Namespace="")]
    public class ParameterConfiguration
    {
        [XmlElementAttribute(ElementName = "Parameter", Namespace = "")]
        public List<Parameter> Parameter { get; set; }
    }
}
