/*
 * Abstract base of logical nodes; the XmlInclude list makes DeviceNode and LayerNode the subtypes
 * the serializer accepts for it.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    [XmlInclude(typeof(DeviceNode))]
    [XmlInclude(typeof(LayerNode))]
    public abstract class Node
    {
        public Point Position { get; set; }
    }
}
