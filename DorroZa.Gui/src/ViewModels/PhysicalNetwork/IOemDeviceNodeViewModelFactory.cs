/*
 * Wraps an OEM device node in a view model tied to the given topology view model.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IOemDeviceNodeViewModelFactory
    {
        IOemDeviceNodeViewModel Create(IViewModel topologyViewModel, IOemDeviceNode node);
    }
}
