/*
 * Creates a new wizard view model around each given page workflow.
 */
namespace DorroZa.Gui.Wizard
{
  public class ViewModelFactory : IViewModelFactory
  {
    public IViewModel Create(IPageWorkFlow workFlow)
    {
      return new ViewModel(workFlow);
    }
  }
}
