/*
 * A leaf descriptor that adds the unit of its values and the probe that measures it.
 */
using DorroZa.Diagnostics.Probes;

namespace DorroZa.Diagnostics.Descriptors
{
    public interface IConcreteMeasurementDescriptor : IAbstractMeasurementDescriptor
    {
        Unit Unit { get; }

        IProbe Probe { get; }
    }
}
