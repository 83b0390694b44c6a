/*
 * Hosts the wizard dialog. It shows the current page's view in WizardBody, swaps that view
 * whenever the view model reports a page change, and keeps the window title in step.
 */
using System.Windows;
 
namespace DorroZa.Gui.Wizard
{
  public partial class View : global::DorroZa.Gui.View.Dialogs.DialogView
  {
    public View()
    {
      InitializeComponent();
      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Unsubscribing from the old view model stops it from swapping pages into this view after
      // the data context has moved on.
      var oldDataContext = e.OldValue as IViewModel;
      if (oldDataContext != null)
      {
        oldDataContext.CurrentPageChanged -= OnCurrentPageChanged;
        WizardBody.Children.Clear();
      }
      var dataContext = e.NewValue as IViewModel;
      if (dataContext != null)
      {
        dataContext.CurrentPageChanged += OnCurrentPageChanged;
        WizardBody.Children.Add((UIElement)dataContext.CurrentPage.View);
        UpdateTitle();
      }
    }

    void OnCurrentPageChanged(IPage page)
    {
      WizardBody.Children.Clear();
      WizardBody.Children.Add((UIElement)page.View);
      UpdateTitle();
    }

    void UpdateTitle()
    {
      var viewModel = DataContext as IViewModel;
      Title = viewModel == null ? "Wizard" : string.Format("{0} ({1} of {2})", viewModel.Title, viewModel.PageNumber, viewModel.TotalPageCount);
    }
  }
}
