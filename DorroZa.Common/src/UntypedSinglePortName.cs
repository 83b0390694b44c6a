/*
 * A single port with a prefix, optional slot and number but no type. ToTypedSinglePortName turns
 * it into a 4.x port name, and ToString formats it the same way that name does.
 */
namespace DorroZa.Common
{
    public class UntypedSinglePortName : UntypedPortName
    {
        public UntypedSinglePortName(string portNumberPrefix, uint? slot, uint number)
            : base(portNumberPrefix)
        {
            Slot = slot;
            Number = number;
        }

        public uint? Slot { get; }

        public uint Number { get; }

        public SingleTaldeVik4xPortName ToTypedSinglePortName(PortType type)
        {
            return new SingleTaldeVik4xPortName(type, PortNumberPrefix, Slot, Number);
        }

        public override string ToString()
        {
            return SingleTaldeVik4xPortName.FormatPort(Slot, PortNumberPrefix, Number);
        }
    }
}
