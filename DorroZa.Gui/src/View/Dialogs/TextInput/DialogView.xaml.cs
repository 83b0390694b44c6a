/*
 * Text input window that uses the given view model as DataContext, shows the application icon, and
 * moves focus to the first focusable element once loaded.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.Dialogs.TextInput;

namespace DorroZa.Gui.View.Dialogs.TextInput
{
    public partial class DialogView : Window
    {

        public DialogView(ViewModel viewModel)
        {
            InitializeComponent();
            this.Icon = ServiceLocator.Current.GetInstance<ResourcesViewModel>().ApplicationWindowIcon;
            this.Loaded += (sender, args) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            DataContext = viewModel;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, so no Close call
            // follows.
            DialogResult = true;
        }
    }
}
