/*
 * Creates explorer view models; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
    public interface IViewModelFactory
    {
        IViewModel Create();
    }
}
