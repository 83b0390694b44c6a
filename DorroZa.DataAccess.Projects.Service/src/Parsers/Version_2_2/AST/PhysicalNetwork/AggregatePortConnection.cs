/*
 * A Connection that groups several port-level links, each one a PortConnection, under one Source
 * and Target pair.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork
{
    [Serializable]
    [XmlType(Namespace = "PhysicalNetwork")]
    public class AggregatePortConnection : Connection
    {
        public PortConnection[] PortConnections { get; set; }
    }
}
