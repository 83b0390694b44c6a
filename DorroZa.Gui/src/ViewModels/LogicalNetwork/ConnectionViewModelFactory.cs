/*
 * Creates a new ConnectionViewModel for each call, passing the endpoints and connection model
 * through unchanged.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class ConnectionViewModelFactory : IConnectionViewModelFactory
    {
        public IConnectionViewModel Create(INodeViewModel source, INodeViewModel target, IConnection connection)
        {
            return new ConnectionViewModel(source, target, connection);
        }
    }
}
