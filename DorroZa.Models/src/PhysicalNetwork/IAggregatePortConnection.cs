/*
 * A graph edge between two device nodes that groups the port connections linking them in an
 * observable collection. Its up state and physical layer raise change events.
 */
using JetBrains.Annotations;
using System;
using System.Collections.ObjectModel;
using QuikGraph;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IAggregatePortConnection : IConnection, IEdge<INetworkNode>
    {
        [NotNull]
        IDeviceNode Source { get; }

        [NotNull]
        IDeviceNode Target { get; }

        [NotNull]
        ObservableCollection<IPortConnection> PortConnections { get; }

        bool Up { get; }

        event Action UpChanged;

        Common.PhysicalLayer PhysicalLayer { get; }
        event Action PhysicalLayerChanged;
    }
}
