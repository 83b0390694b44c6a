/*
 * Serializable link from one source port to one target port, both given as integer ids. It also
 * holds an up flag and a physical layer, and every value is stored as an attribute.
 */
using System;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class PortConnection
    {
        [XmlAttribute]
        public Boolean Up { get; set; }
        [XmlAttribute]
        public Int32 SourcePort { get; set; }
        [XmlAttribute]
        public Int32 TargetPort { get; set; }
        [XmlAttribute]
        public PhysicalLayer PhysicalLayer { get; set; }
    }
}
