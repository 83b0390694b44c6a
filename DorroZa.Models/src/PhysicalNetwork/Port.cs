/*
 * The base class for a device port. It holds identity data set once at construction, mutable links
 * to the owning device and to a port connection, and a physical layer. Setting Device or
 * PortConnection raises the matching event with this port on every assignment, while
 * PhysicalLayerChanged fires only when the value actually changes. The DorroZa connection is not
 * stored; it is found on demand among the owning device's connections. PortConnection objects set
 * this port's PortConnection link when they are built and clear it on Dispose.
 */
using System.Linq;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public abstract class Port : IPort
    {
        #region Fields
        private IDeviceNode m_device;
        private IPortConnection m_portConnection;
        private PhysicalLayer m_physicalLayer;
        #endregion
        #region Constructors
        protected Port(BasePortName name, PortType portType, LldpPortId portId, int portNumber, bool isManuallyAdded, PhysicalLayer physicalLayer, int interfaceIndex)
        {
            // Only portId is checked; the name and the other values are stored as given.
            if (portId == null)
            {
                throw new System.ArgumentNullException(nameof(portId));
            }

            Name = name;
            Type = portType;
            PortId = portId;
            IsManuallyAdded = isManuallyAdded;
            PortNumber = portNumber;
            InterfaceIndex = interfaceIndex;
            m_physicalLayer = physicalLayer;
        }
        #endregion

        #region Events :
        public event System.Action<IPort> DeviceChanged;
        #endregion
        #region Properties

        public IDeviceNode Device
        {
            get { return m_device; }
            set
            {
                m_device = value;
                DeviceChanged?.Invoke(this);
            }
        }

        #endregion

        #region Properties

        public PortType Type { get; }

        #endregion

        #region Properties

        public BasePortName Name { get; }

        #endregion

        #region Properties

        public LldpPortId PortId { get; }

        #endregion

        #region Properties

        public int InterfaceIndex { get; }

        #endregion

        #region Events :
        public event System.Action PhysicalLayerChanged;
        #endregion
        #region Properties

        public PhysicalLayer PhysicalLayer
        {
            get { return m_physicalLayer; }
            set
            {
                // Reassigning the current layer raises nothing.
                if (m_physicalLayer != value)
                {
                    m_physicalLayer = value;
                    PhysicalLayerChanged?.Invoke();
                }
            }
        }

        #endregion

        #region Events :
        public event System.Action<IPort> PortConnectionChanged;
        #endregion
        #region Properties

        public IPortConnection PortConnection
        {
            get { return m_portConnection; }
            // There is no equality check, so assigning the same connection, or null, still raises
            // PortConnectionChanged.
            set
            {
                m_portConnection = value;
                PortConnectionChanged?.Invoke(this);
            }
        }

        #endregion

        #region Properties

        public IDorroZaConnection DorroZaConnection
        {
            get
            {
                // Casting a null device gives null, and the getter then returns null. A device
                // that is not an INetworkNode throws InvalidCastException.
                var deviceAsNetworkNode = (INetworkNode)Device;
                if (deviceAsNetworkNode == null)
                {
                    return null;
                }
                // Matches the connection by reference to this port and returns the first one
                // found, or null when there is none.
                return deviceAsNetworkNode.Connections.OfType<IDorroZaConnection>()
                    .FirstOrDefault(c => c.DevicePort == this);
            }
        }

        #endregion

        #region Properties

        public bool IsManuallyAdded { get; }

        #endregion

        #region Properties

        public int PortNumber { get; }

        #endregion
        #region Methods
        public override string ToString()
        {
            // Produces text such as { Id: x, Name: y } from the ToString of PortId and Name; the
            // doubled braces become literal braces.
            return $"{{ Id: {PortId}, Name: {Name} }}";
        }
        #endregion

    }

    #endregion

}
