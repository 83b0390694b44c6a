/*
 * A device node that also carries a backup baseline.
 */
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IKnownDeviceNode : IDeviceNode, Common.IAttachedObjectBinder
    {
        IDeviceBaseline Baseline { get; }
    }
}
