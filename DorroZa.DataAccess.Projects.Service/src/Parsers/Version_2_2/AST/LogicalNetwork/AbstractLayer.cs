/*
 * Common base for logical layers; its XmlInclude lets Nodes and ViewPort be written and read on
 * both RootLayer and Layer elements.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    [XmlInclude(typeof(RootLayer))]
    [XmlInclude(typeof(Layer))]
    public class AbstractLayer
    {
        public Node[] Nodes { get; set; }
        public Rect ViewPort { get; set; }
    }
}
