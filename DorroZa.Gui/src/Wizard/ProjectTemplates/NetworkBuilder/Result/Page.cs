/*
 * Wires the result page: it builds the page's view model from the shared workflow context and a
 * view bound to it, and exposes both through PageBase's overrides.
 */
using System;
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.Result
{
  public class Page : PageBase
  {
    public Page(WorkFlowContext workFlowContext)
    {
      if (workFlowContext == null)
        throw new ArgumentNullException(nameof(workFlowContext));

      var viewModel = new ViewModel(workFlowContext);
      ViewModel = viewModel;
      View = new View
      {
        DataContext = viewModel
      };
    }

    public override UserControl View { get; }
    public override IPageViewModel ViewModel { get; }
  }
}
