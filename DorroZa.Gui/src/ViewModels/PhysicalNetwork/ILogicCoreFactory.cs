/*
 * Builds an ILogicCore around the IGraph instance passed in.
 */
namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface ILogicCoreFactory
    {
        ILogicCore Create(IGraph graph);
    }
}
