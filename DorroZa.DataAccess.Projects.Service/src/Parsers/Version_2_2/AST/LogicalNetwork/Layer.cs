/*
 * A named logical layer: the name is written as an attribute, while nodes and the viewport come
 * from AbstractLayer.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    public class Layer : AbstractLayer
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
