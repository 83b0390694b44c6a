/*
 * A DeviceNode built from unknown ports that adds no state of its own. It passes every argument to
 * DeviceNode and overrides only ToString, which prints "Unknown device: " followed by the
 * inherited IPAddress.
 */
using System;
using System.Collections.Generic;

using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class UnknownDeviceNode : DeviceNode, IUnknownDeviceNode
    {
        #region Public Constructors
        public UnknownDeviceNode(Guid id, INetwork network, IEnumerable<IUnknownPort> unknownPorts, IEnumerable<Func<INetworkNode, object>> attachedObjectConstructors, IVendor vendor) :
            base(id, network, unknownPorts, attachedObjectConstructors, vendor)
        {
        }
        #endregion
        #region Methods
        public override string ToString()
        {
            return $"Unknown device: {IPAddress}";
        }
        #endregion

    }

    #endregion

}
