/*
 * A named measurement descriptor with keys and a settable parent group, shared by leaves and
 * groups.
 */
using System.Collections.Generic;

namespace DorroZa.Diagnostics.Descriptors
{
    public interface IAbstractMeasurementDescriptor
    {
        string Name { get; }

        IEnumerable<string> Keys { get; }

        IMeasurementDescriptorGroup Parent { get; set; }
    }
}
