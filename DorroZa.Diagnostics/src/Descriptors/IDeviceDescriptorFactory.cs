/*
 * Builds a device descriptor from a known device node, honouring the experimental features flag.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public interface IDeviceDescriptorFactory
    {
        IDeviceDescriptor Create(IKnownDeviceNode device, bool enableExperimentalFeatures);
    }
}
