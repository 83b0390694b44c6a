/*
 * Builds a wizard page by creating one view model from the workflow context and using that same
 * instance as both the page's ViewModel and the new View's DataContext.
 */
using DorroZa.Gui;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.PathSelection {
  public class Page : PageBase {
    public Page(WorkFlowContext workFlowContext) {
      if (workFlowContext == null) throw new System.ArgumentNullException("workFlowContext");

      var viewModel = new ViewModel(workFlowContext);
      ViewModel = viewModel;
      View = new View {
        DataContext = viewModel
      };
    }

    public override System.Windows.Controls.UserControl View { get; }
    public override IPageViewModel ViewModel { get; }
  }
}
