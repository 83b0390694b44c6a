/*
 * Builds a port for an unknown device; the parameters follow the OEM port factory, with the port
 * number before the manually-added flag.
 */
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IUnknownPortFactory
    {
        IUnknownPort Create(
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
