/*
 * Hands out a new, empty Graph on each call.
 */
namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class GraphFactory : IGraphFactory
    {
        public IGraph Create()
        {
            return new Graph();
        }
    }
}
