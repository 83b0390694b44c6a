/*
 * Builds a connection view model from an aggregate port connection; the flag asks for source and
 * target to be presented swapped.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public interface IConnectionViewModelFactory
    {
        IConnectionViewModel Create(IAggregatePortConnection connection, bool switchSourceAndTarget);
    }
}
