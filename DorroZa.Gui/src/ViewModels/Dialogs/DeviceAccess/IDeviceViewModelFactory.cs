/*
 * Wraps one device node as an editable access row.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IDeviceNode node);
    }
}
