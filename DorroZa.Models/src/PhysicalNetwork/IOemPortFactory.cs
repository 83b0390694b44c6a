/*
 * Builds an OEM port; here the port number comes before the manually-added flag, the reverse of
 * the vendor port factory.
 */
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IOemPortFactory
    {
        IOemPort Create(
            Common.BasePortName name,
            Common.PortType portType,
            Common.LldpPortId portId,
            int portNumber,
            bool isManuallyAdded,
            Common.PhysicalLayer physicalLayer,
            int interfaceIndex
        );
    }
}
