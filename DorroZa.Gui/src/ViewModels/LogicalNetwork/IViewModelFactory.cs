/*
 * Creates logical network view models; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface IViewModelFactory
    {
        IViewModel Create();
    }
}
