/*
 * Creates the CLI tab view model without needing any inputs.
 */
namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public interface IViewModelFactory
    {
        IViewModel Create();
    }
}
