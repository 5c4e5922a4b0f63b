/*
 * Represents one Parameter element whose dataAddress, functionCode and value attributes are kept
 * as unparsed strings, so any numeric interpretation is left to callers.
 */
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName = "Parameter", Namespace = "")]
    public class Parameter
    {
        [XmlAttributeAttribute(AttributeName = "dataAddress")]
        public string DataAddress { get; set; }

        [XmlAttributeAttribute(AttributeName = "functionCode")]
        public string FunctionCode { get; set; }

        [XmlAttributeAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }
}
