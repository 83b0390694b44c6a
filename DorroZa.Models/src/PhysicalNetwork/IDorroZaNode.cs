/*
 * A physical network node that exposes its DorroZa connections.
 */
using System.Collections.Generic;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDorroZaNode : INetworkNode, Common.IAttachedObjectBinder
    {
        IEnumerable<IDorroZaConnection> Connections { get; }
    }
}
