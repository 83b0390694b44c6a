/*
 * A logical node that holds a whole nested Layer element, so layers can nest inside one another
 * through LayerNode.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    public class LayerNode : Node
    {
        public Layer Layer { get; set; }
    }
}
