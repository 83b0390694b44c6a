/*
 * Builds a vendor port; unlike the OEM and unknown port factories, the manually-added flag comes
 * before the port number.
 */
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IVendorPortFactory
    {
        IVendorPort Create(
            Common.BasePortName name,
            Common.PortType portType,
            Common.LldpPortId portId,
            bool isManuallyAdded,
            int portNumber,
            Common.PhysicalLayer physicalLayer,
            int interfaceIndex
        );
    }
}
