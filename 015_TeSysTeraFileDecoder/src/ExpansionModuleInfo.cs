/*
 * Holds the identifying attributes of one expansion module as read from its ExpansionModuleInfo
 * element.
 */
using System;
using System.Xml.Serialization;

namespace TeSysTeraFileDecoder
{
    [XmlRootAttribute(ElementName="ExpansionModuleInfo", Namespace="")]
    public class ExpansionModuleInfo
    {
        /// <summary>
        /// Parsed as an integer, so non-numeric id text makes the whole deserialization throw.
        /// </summary>
        [XmlAttributeAttribute(AttributeName="id")]
        public Int32 Id { get; set; }

        [XmlAttributeAttribute(AttributeName="reference")]
        public string Reference { get; set; }

        [XmlAttributeAttribute(AttributeName="firmwareVersion")]
        public string FirmwareVersion { get; set; }
    }
}
