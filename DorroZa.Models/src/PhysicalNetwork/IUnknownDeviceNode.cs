using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// A device whose type is not recognised, so it carries no backup baseline.
    /// </summary>
    public interface IUnknownDeviceNode : IDeviceNode, INetworkNode, Common.IAttachedObjectBinder
    {
    }
}
