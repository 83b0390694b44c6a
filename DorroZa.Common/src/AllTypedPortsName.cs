/*
 * A typed port name for all ports of one type, built by passing null as the base's second
 * argument.
 */
namespace DorroZa.Common
{
    public class AllTypedPortsName : TypedPortName
    {
        public AllTypedPortsName(PortType type)
            : base(type, null)
        {
        }
    }
}
