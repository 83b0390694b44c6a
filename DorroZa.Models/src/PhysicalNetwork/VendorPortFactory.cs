/*
 * Creates vendor ports. It takes physicalLayer before interfaceIndex and hands taldeVikPortNumber
 * to VendorPort as the port number, in the order that constructor expects.
 */
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class VendorPortFactory : IVendorPortFactory
    {
        #region Public Methods
        public IVendorPort Create(BasePortName name, PortType portType, LldpPortId portId, bool isManuallyAdded, int taldeVikPortNumber, PhysicalLayer physicalLayer, int interfaceIndex)
        {
            return new VendorPort(name, portType, portId, isManuallyAdded, taldeVikPortNumber, interfaceIndex, physicalLayer);
        }


        #endregion

    }

    #endregion

}
