/*
 * A logical node that adds an integer PhysicalNodeId, written as an XML attribute, to the
 * inherited Position.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    public class DeviceNode : Node
    {
        [XmlAttribute]
        public int PhysicalNodeId { get; set; }
    }
}
