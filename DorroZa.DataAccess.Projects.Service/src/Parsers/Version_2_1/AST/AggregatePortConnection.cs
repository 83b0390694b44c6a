/*
 * Serializable connection that groups several port-to-port connections under one source and
 * target.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class AggregatePortConnection : Connection
    {
        public PortConnection[] PortConnections { get; set; }
    }
}
