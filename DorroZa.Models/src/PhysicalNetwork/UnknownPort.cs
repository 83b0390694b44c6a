/*
 * Adds nothing to Port: every argument is forwarded in the same order, so Port's null check on
 * portId applies to unknown ports too.
 */
using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class UnknownPort : Port, IUnknownPort
    {
        #region Public Constructors
        public UnknownPort(BasePortName name, PortType portType, LldpPortId portId, int portNumber, bool isManuallyAdded, PhysicalLayer physicalLayer, int interfaceIndex) :
            base(name, portType, portId, portNumber, isManuallyAdded, physicalLayer, interfaceIndex)
        {
        }
        #endregion
    }

    #endregion

}
