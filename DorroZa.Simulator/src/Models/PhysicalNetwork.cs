using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Simulator.Models
{
    public class PhysicalNetwork
    {
        /// <summary>
        /// dorroZaConnections is not checked here; a null value fails in ToList with a different
        /// exception than the one thrown for connections.
        /// </summary>
        public PhysicalNetwork(IEnumerable<Connection> connections, IEnumerable<DorroZaConnection> dorroZaConnections)
        {
            if (connections == null)
                throw new ArgumentNullException(nameof(connections));

            Connections = connections.ToList();
            DorroZaConnections = dorroZaConnections.ToList();
        }

        public IList<Connection> Connections { get; }

        public IList<DorroZaConnection> DorroZaConnections { get; }
    }
}
