/*
 * Lists the top-level measurement descriptors for a known device node, possibly including
 * experimental ones when the flag is set.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public interface IMeasurementDescriptorFactory
    {
        IEnumerable<IAbstractMeasurementDescriptor> Create(
           IKnownDeviceNode knownDeviceNode,
           bool enableExperimentalFeatures);
    }
}
