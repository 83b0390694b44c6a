/*
 * Exposes the vendor device node that its owner holds as a model.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common
{
    public interface INodeOwner
    {
        IVendorDeviceNode Model { get; }
    }
}
