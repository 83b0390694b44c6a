/*
 * Creates the edge view model for a connection, using the existing view models of its source node
 * and target device as its two endpoints.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public class DorroZaConnectionViewModelFactory : IDorroZaConnectionViewModelFactory
    {
        public IDorroZaConnectionViewModel Create(IDorroZaConnection connection, IDorroZaNodeViewModel source, IDeviceNodeViewModel target)
        {
            return new DorroZaConnectionViewModel(connection, source, target);
        }
    }
}
