/*
 * Builds an aggregate connection view between two device node view models.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IAggregatePortConnectionViewModelFactory
    {
        IAggregatePortConnectionViewModel Create(IAggregatePortConnection connection, IDeviceNodeViewModel source, IDeviceNodeViewModel target);
    }
}
