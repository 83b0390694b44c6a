/*
 * Creates a diagnostics view model with no arguments.
 */
namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IViewModelFactory
    {
        IViewModel Create();
    }
}
