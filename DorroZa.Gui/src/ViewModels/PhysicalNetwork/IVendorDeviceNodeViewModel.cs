/*
 * Adds a read-only FrntMode value to the known-device node view model.
 */
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IVendorDeviceNodeViewModel : IKnownDeviceNodeViewModel
    {
        FrntMode FRNTMode { get; }
    }
}
