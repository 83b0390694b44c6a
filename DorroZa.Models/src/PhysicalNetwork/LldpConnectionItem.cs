using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// Contains information about one remote port on a device that this device
    /// is directly connected to.  This is what populates the remote device's Connections
    /// property.
    /// </summary>
    public class LldpConnectionItem
    {
        /// <summary>
        /// Port number on the local device, the one reporting this item, where the remote neighbour
        /// was seen.
        /// </summary>
        public int LocalPortNumber { get; set; }

        /// <summary>
        /// Because LLDP is based on Ethernet adjacency, this is a more reliable way
        /// to determine that a discovered device should actually be the same device
        /// as another one, even if they are in different subnets and therefore
        /// not discoverable via IP/HTTP/SNMP.
        /// </summary>
        public LldpChassisId   RemoteChassisId { get; set; }

        /// <summary>
        /// A device can have multiple ports, so this indicates which of the remote device's
        /// ports is connected to the local port.
        /// </summary>
        public LldpPortId      RemotePortId { get; set; }

        /// <summary>
        /// We store this in order to tell which switch is newer, if two are connected to
        /// each other.  (E.g. you replace one switch with another, but don't tell DorroZa
        /// about it.)
        /// </summary>
        public uint Timestamp { get; set; }

        /// <summary>
        /// Parameterless so that items can be created and filled through their setters; every field
        /// starts at its default value.
        /// </summary>
        public LldpConnectionItem()
        {
        }
    }
}
