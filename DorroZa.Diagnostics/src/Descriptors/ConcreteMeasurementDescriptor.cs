/*
 * Leaf descriptor that pairs a named measurement with the unit it is reported in and the probe
 * that produces its values; the probe is required, while the unit is stored as given.
 */
using System;
using DorroZa.Diagnostics.Probes;

namespace DorroZa.Diagnostics.Descriptors
{
    public class ConcreteMeasurementDescriptor : AbstractMeasurementDescriptor, IConcreteMeasurementDescriptor
    {
        public ConcreteMeasurementDescriptor(string name, Unit unit, IProbe probe)
            : base(name)
        {
            if (probe == null)
            {
                throw new ArgumentNullException("probe");
            }

            Unit = unit;
            Probe = probe;
        }

        public Unit Unit { get; }
        public IProbe Probe { get; }
    }
}
