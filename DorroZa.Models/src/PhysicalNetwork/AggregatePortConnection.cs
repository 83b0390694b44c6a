using System;
using DorroZa.Common;
using System.Linq;
using System.Collections.ObjectModel;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// Represents a connection between two devices. Such a connection can absorb several physical connections
    /// (via <see cref="IPortConnection"/>s) between ports on the the two devices.
    /// </summary>
    public class AggregatePortConnection : Connection, IAggregatePortConnection
    {
        /// <summary>
        /// Every add or remove on this collection re-wires event subscriptions and raises both
        /// change events.
        /// </summary>
        private readonly ObservableCollection<IPortConnection> m_portConnections = new ObservableCollection<IPortConnection>();

        public AggregatePortConnection(IDeviceNode source, IDeviceNode target)
            : base(source, target)
        {
            // Repeats the base class checks; the base constructor has already thrown for null by
            // this point.
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            m_portConnections.CollectionChanged += (sender, args) =>
                {
                    // Removed links are unsubscribed first so their later changes no longer reach
                    // this aggregate.
                    if (args.OldItems != null)
                    {
                        // Unsubscribe from events of removed connections
                        foreach (IPortConnection p in args.OldItems)
                        {
                            p.UpChanged -= OnUpChangedOnConnection;
                            p.PhysicalLayerChanged -= OnPhysicalLayerChangedOnAnyConnection;
                        }
                    }

                    if (args.NewItems != null)
                    {
                        foreach (IPortConnection p in args.NewItems)
                        {
                            p.UpChanged += OnUpChangedOnConnection;
                            p.PhysicalLayerChanged += OnPhysicalLayerChangedOnAnyConnection;
                        }
                    }

                    // Any change to the set of links can change Up and PhysicalLayer, so both
                    // events are raised for every change, even when the result stays the same.
                    var up = UpChanged;
                    if (up != null)
                        up();

                    var phy = PhysicalLayerChanged;
                    if (phy != null)
                        phy();
                };
        }

        private void OnPhysicalLayerChangedOnAnyConnection()
        {
            var phy = PhysicalLayerChanged;
            if (phy != null)
                phy();
        }

        private void OnUpChangedOnConnection()
        {
            var up = UpChanged;
            if (up != null)
                up();
        }

        /// <summary>
        /// True when there are no port links at all, because All on an empty sequence is true.
        /// </summary>
        public bool Up { get { return m_portConnections.All(c => c.Up); } }
        public event Action UpChanged;

        /// <summary>
        /// Gets the source of this connection.
        /// </summary>
        public new IDeviceNode Source { get { return (IDeviceNode)base.Source; } }

        /// <summary>
        /// Gets the target of this connection.
        /// </summary>
        public new IDeviceNode Target { get { return (IDeviceNode)base.Target; } }
        public ObservableCollection<IPortConnection> PortConnections { get { return m_portConnections; } }

        /// <summary>
        /// Gets the aggregate physical layer of all connection on this connection.
        /// If there are no underlying connections <see cref="PhysicalLayer.Unknown"/> is returned.
        /// If the layers differ <see cref="Common.PhysicalLayer.Mixed"/> is returned.
        /// </summary>
        public PhysicalLayer PhysicalLayer
        {
            get
            {
                if (!m_portConnections.Any())
                    return PhysicalLayer.Unknown;

                var currentLayer = m_portConnections.First().PhysicalLayer;
                // For example, two copper links and one fibre link give Mixed; a single link
                // gives its own layer.
                var layersDiffer = m_portConnections.Skip(1).Any(connection => connection.PhysicalLayer != currentLayer);
                if (layersDiffer)
                    return PhysicalLayer.Mixed;

                return currentLayer;
            }
        }

        /// <summary>
        /// Occurs after <see cref="PhysicalLayer"/> changed.
        /// This will be triggered by modifications of any of the underlying connections as well.
        /// </summary>
        public event Action PhysicalLayerChanged;
    }

    public class AggregatePortConnectionFactory : IAggregatePortConnectionFactory
    {
        public IAggregatePortConnection Create(IDeviceNode source, IDeviceNode target)
        {
            return new AggregatePortConnection(source, target);
        }
    }
}
