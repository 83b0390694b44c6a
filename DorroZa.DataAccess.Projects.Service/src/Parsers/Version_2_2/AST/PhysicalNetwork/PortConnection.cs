/*
 * One port-to-port link inside an aggregate connection: an up flag, source and target port
 * integers, and the physical layer, all kept as XML attributes. Up is written as true or false.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class PortConnection
    {
        [XmlAttribute]
        public bool Up { get; set; }

        [XmlAttribute]
        public int SourcePort { get; set; }

        [XmlAttribute]
        public int TargetPort { get; set; }

        [XmlAttribute]
        public PhysicalLayer PhysicalLayer { get; set; }
    }
}
