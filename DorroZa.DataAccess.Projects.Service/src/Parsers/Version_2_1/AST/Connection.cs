/*
 * Abstract serializable link with integer Source and Target attributes. The XmlInclude attributes
 * let the serializer read and write both subclasses through this base type.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    [XmlInclude(typeof(DorroZaConnection))]
    [XmlInclude(typeof(AggregatePortConnection))]
    public abstract class Connection
    {
        [XmlAttribute]
        public Int32 Source { get; set; }
        [XmlAttribute]
        public Int32 Target { get; set; }
    }
}
