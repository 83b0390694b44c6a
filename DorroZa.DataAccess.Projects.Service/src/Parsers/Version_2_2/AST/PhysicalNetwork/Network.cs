/*
 * Root of the physical topology: an array of nodes and an array of connections, with each element
 * tagged by its concrete subclass.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class Network
    {
        public NetworkNode[] Nodes { get; set; }
        public Connection[] Connections { get; set; }
    }
}
