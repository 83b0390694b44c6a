/*
 * Creates empty logical graphs; Create takes no arguments.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface IGraphFactory
    {
        IGraph Create();
    }
}
