/*
 * A port identifier stored as two XML attributes: the raw Value text and a LldpPortIdType enum
 * written by its member name.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class LldpPortId
    {
        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public LldpPortIdType Type { get; set; }
    }
}
