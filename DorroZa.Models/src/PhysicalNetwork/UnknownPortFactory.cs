/*
 * Creates unknown ports by passing each argument, in the same order, to the UnknownPort
 * constructor. Each call returns a new port with no device or connection attached.
 */
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class UnknownPortFactory : IUnknownPortFactory
    {
        #region Public Methods

        public IUnknownPort Create(BasePortName name, PortType portType, LldpPortId portId, int portNumber, bool isManuallyAdded, PhysicalLayer physicalLayer, int interfaceIndex)
        {
            return new UnknownPort(name, portType, portId, portNumber, isManuallyAdded, physicalLayer, interfaceIndex);
        }
        #endregion

    }

    #endregion

}
