namespace DorroZa.Common
{
    /// <summary>
    /// A single port of a TaldeVik device: an optional slot and a port number, plus the prefix
    /// letter kept by the base class. The 4.x and 5.x classes give the firmware's syntax.
    /// </summary>
    public abstract class SingleTaldeVikPortName : TypedSinglePortName
    {
        protected SingleTaldeVikPortName(PortType type, uint number)
            : this(type, null, null, number)
        {
        }

        protected SingleTaldeVikPortName(PortType type, uint slot, uint number)
            : this(type, null, (uint?)slot, number)
        {
        }

        protected SingleTaldeVikPortName(PortType type, string portNumberPrefix, uint number)
            : this(type, portNumberPrefix, null, number)
        {
        }

        protected SingleTaldeVikPortName(PortType type, string portNumberPrefix, uint slot, uint number)
            : this(type, portNumberPrefix, (uint?)slot, number)
        {
        }

        protected SingleTaldeVikPortName(PortType type, string portNumberPrefix, uint? slot, uint number)
            : base(type, portNumberPrefix)
        {
            Slot = slot;
            Number = number;
        }

        public uint? Slot { get; }

        public uint Number { get; }
    }
}
