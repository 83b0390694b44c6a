/*
 * Serializable port id made of a text value and its type, both stored as XML attributes.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class LldpPortId
    {
        [XmlAttribute]
        public String Value { get; set; }
        [XmlAttribute]
        public LldpPortIdType Type { get; set; }
    }
}
