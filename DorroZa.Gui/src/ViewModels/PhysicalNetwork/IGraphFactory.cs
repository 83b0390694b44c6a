/*
 * Supplies IGraph instances so callers never name a concrete graph type.
 */
namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IGraphFactory
    {
        IGraph Create();
    }
}
