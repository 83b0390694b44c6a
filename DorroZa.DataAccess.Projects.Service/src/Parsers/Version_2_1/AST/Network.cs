/*
 * Serializable network holding an array of nodes and an array of connections.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class Network
    {
        public NetworkNode[] Nodes { get; set; }
        public Connection[] Connections { get; set; }
    }
}
