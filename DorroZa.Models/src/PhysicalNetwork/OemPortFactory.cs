/*
 * Creates OEM ports by forwarding each argument, in the same order, to the OemPort constructor.
 * Each call returns a new port with no device and no connection set.
 */
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class OemPortFactory : IOemPortFactory
    {
        #region Public Methods
        public IOemPort Create(BasePortName name, PortType portType, LldpPortId portId, int portNumber, bool isManuallyAdded, PhysicalLayer physicalLayer, int interfaceIndex)
        {
            return new OemPort(name, portType, portId, portNumber, isManuallyAdded, physicalLayer, interfaceIndex);
        }
        #endregion
    }

    #endregion

}
