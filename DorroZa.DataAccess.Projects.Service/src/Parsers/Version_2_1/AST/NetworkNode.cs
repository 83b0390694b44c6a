/*
 * Abstract serializable base for every node, giving each one an integer ReferenceId attribute and
 * a position. XmlInclude registers its two direct subclasses so the serializer can reach all node
 * types.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    [XmlInclude(typeof(DeviceNode))]
    [XmlInclude(typeof(DorroZaNode))]
    public abstract class NetworkNode
    {
        [XmlAttribute]
        public Int32 ReferenceId { get; set; }
        public Point Position { get; set; }
    }
}
