/*
 * Abstract base for physical links, with Source and Target as integer attributes; XmlInclude
 * limits its subtypes to AggregatePortConnection and DorroZaConnection.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    [XmlInclude(typeof(AggregatePortConnection))]
    [XmlInclude(typeof(DorroZaConnection))]
    public abstract class Connection
    {
        [XmlAttribute]
        public int Source { get; set; }

        [XmlAttribute]
        public int Target { get; set; }
    }
}
