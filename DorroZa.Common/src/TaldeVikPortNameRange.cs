/*
 * Base for typed port ranges. Every constructor chains to the last one, which hands the type and
 * prefix to TypedPortName and stores the four range values, while subclasses supply the text
 * through QualifiedName.
 */
namespace DorroZa.Common
{
    /// <summary>
    /// A typed range of TaldeVik ports from StartNumber (in StartSlot) to EndNumber (in EndSlot);
    /// both slots are null when the ports have no slot.
    /// </summary>
    public abstract class TaldeVikPortNameRange : TypedPortName
    {
        /// <summary>
        /// No slots, so both stay null.
        /// </summary>
        protected TaldeVikPortNameRange(PortType type, uint startNumber, uint endNumber)
            : this(type, null, startNumber, endNumber, null, null)
        {
        }

        /// <summary>
        /// The non-nullable slots are cast, so both ends always carry a slot.
        /// </summary>
        protected TaldeVikPortNameRange(PortType type, uint startNumber, uint endNumber, uint startSlot, uint endSlot)
            : this(type, null, startNumber, endNumber, (uint?)startSlot, (uint?)endSlot)
        {
        }

        protected TaldeVikPortNameRange(PortType type, uint startNumber, uint endNumber, uint? startSlot, uint? endSlot)
            : this(type, null, startNumber, endNumber, startSlot, endSlot)
        {
        }

        protected TaldeVikPortNameRange(PortType type, string portNumberPrefix, uint startNumber, uint endNumber, uint startSlot, uint endSlot)
            : this(type, portNumberPrefix, startNumber, endNumber, (uint?)startSlot, (uint?)endSlot)
        {
        }

        protected TaldeVikPortNameRange(PortType type, string portNumberPrefix, uint startNumber, uint endNumber, uint? startSlot, uint? endSlot)
            : base(type, portNumberPrefix)
        {
            StartNumber = startNumber;
            EndNumber = endNumber;
            StartSlot = startSlot;
            EndSlot = endSlot;
        }

        /// <summary>
        /// All four values are read-only, fixed at construction.
        /// </summary>
        public uint StartNumber { get; }
        public uint EndNumber { get; }
        public uint? StartSlot { get; }
        public uint? EndSlot { get; }

        /// <summary>
        /// Each syntax supplies its own text, such as the ".." form of TaldeVik5xPortNameRange.
        /// </summary>
        public abstract string QualifiedName { get; }
    }
}
