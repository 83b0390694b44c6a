/*
 * A port range with a prefix, numbers and optional slots but no port type; ToTypedRange adds the
 * type and yields a 4.x range with the same values.
 */
namespace DorroZa.Common
{
    public class UntypedPortNameRange : UntypedPortName
    {
        public UntypedPortNameRange(string portNumberPrefix, uint startNumber, uint endNumber, uint? startSlot, uint? endSlot)
            : base(portNumberPrefix)
        {
            StartNumber = startNumber;
            EndNumber = endNumber;
            StartSlot = startSlot;
            EndSlot = endSlot;
        }

        public uint StartNumber { get; }
        public uint EndNumber { get; }
        public uint? StartSlot { get; }
        public uint? EndSlot { get; }

        public TaldeVik4xPortNameRange ToTypedRange(PortType type)
        {
            return new TaldeVik4xPortNameRange(type, PortNumberPrefix, StartNumber, EndNumber, StartSlot, EndSlot);
        }

        /// <summary>
        /// Each end is written by the 4.x single-port formatter, and the two are joined with "-".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}", SingleTaldeVik4xPortName.FormatPort(StartSlot, PortNumberPrefix, StartNumber),
                SingleTaldeVik4xPortName.FormatPort(EndSlot, PortNumberPrefix, EndNumber));
        }
    }
}
