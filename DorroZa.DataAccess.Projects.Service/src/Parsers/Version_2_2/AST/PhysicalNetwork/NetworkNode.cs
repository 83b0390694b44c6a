/*
 * Abstract base of physical nodes, carrying an integer ReferenceId attribute and a Position
 * element; XmlInclude names DeviceNode and DorroZaNode as its direct subtypes.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    [XmlInclude(typeof(DeviceNode))]
    [XmlInclude(typeof(DorroZaNode))]
    public abstract class NetworkNode
    {
        [XmlAttribute]
        public int ReferenceId { get; set; }
        public Point Position { get; set; }
    }
}
