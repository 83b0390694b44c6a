/*
 * An edge from a DorroZa node to one port of a device node, carrying its own physical layer.
 */
using QuikGraph;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IDorroZaConnection : IConnection, IEdge<INetworkNode>
    {
        IDorroZaNode Source { get; }
        IDeviceNode Target { get; }

        IPort DevicePort { get; }

        Common.PhysicalLayer PhysicalLayer { get; }
    }
}
