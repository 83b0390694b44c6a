/*
 * Creates the selected-device view model for a known device node.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice
{
    public interface ISelectedViewModelFactory
    {
        ISelectedViewModel Create(IKnownDeviceNode node);
    }
}
