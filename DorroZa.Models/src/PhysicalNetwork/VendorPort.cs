/*
 * Adds nothing to Port. Its constructor takes isManuallyAdded, portNumber, interfaceIndex and
 * physicalLayer in a different order and rearranges them into Port's order.
 */
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class VendorPort : Port, IVendorPort
    {
        #region Public Constructors
        public VendorPort(BasePortName name, PortType portType, LldpPortId portId, bool isManuallyAdded, int portNumber, int interfaceIndex, PhysicalLayer physicalLayer) :
            base(name, portType, portId, portNumber, isManuallyAdded, physicalLayer, interfaceIndex)
        {
        }
        #endregion
    }

    #endregion

}
