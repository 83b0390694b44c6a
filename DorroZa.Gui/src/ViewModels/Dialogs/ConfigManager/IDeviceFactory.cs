/*
 * Creates device summaries, either empty or filled from a vendor device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public interface IDeviceFactory
    {
        IDevice Create();
        IDevice Create(IVendorDeviceNode node);
    }
}
