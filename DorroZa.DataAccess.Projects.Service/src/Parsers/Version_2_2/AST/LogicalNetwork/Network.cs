/*
 * One logical network: Id and Name are written as attributes, and all of its content hangs off a
 * single RootLayer element.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "LogicalNetwork")]
    public class Network
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        public RootLayer RootLayer { get; set; }
    }
}
