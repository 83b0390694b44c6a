/*
 * Creates the wizard dialog view model that drives a given page workflow.
 */
namespace DorroZa.Gui.Wizard
{
    public interface IViewModelFactory
    {
        IViewModel Create(IPageWorkFlow workFlow);
    }
}
