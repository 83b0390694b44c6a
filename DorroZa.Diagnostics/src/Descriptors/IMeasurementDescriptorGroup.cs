/*
 * A descriptor that contains other descriptors. Its children are fetched asynchronously for a
 * given device node and can be cancelled, so an implementation may let them depend on that device.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public interface IMeasurementDescriptorGroup : IAbstractMeasurementDescriptor
    {
        Task<IEnumerable<IAbstractMeasurementDescriptor>> GetChildren(IKnownDeviceNode deviceNode, CancellationToken cancellationToken);
    }
}
