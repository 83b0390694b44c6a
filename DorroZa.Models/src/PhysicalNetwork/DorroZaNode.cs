using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Models.PhysicalNetwork
{
    public class DorroZaNode : NetworkNode, IDorroZaNode
    {
        public DorroZaNode(INetwork network, IEnumerable<Func<INetworkNode, object>> attachedObjectConstructors)
            : base(network, attachedObjectConstructors)
        {
        }

        /// <summary>
        /// Keeps only base connections that are IDorroZaConnection; others are skipped, not
        /// reported.
        /// </summary>
        public IEnumerable<IDorroZaConnection> Connections => base.Connections.OfType<IDorroZaConnection>();
    }
}
