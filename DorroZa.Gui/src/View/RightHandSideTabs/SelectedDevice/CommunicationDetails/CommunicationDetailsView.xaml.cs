/*
 * Code-behind for the communication details view that pauses its view model while the view is
 * hidden and resumes it when shown again.
 */
using System.Windows;
using System.Windows.Controls;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails;

namespace DorroZa.Gui.View.RightHandSideTabs.SelectedDevice.CommunicationDetails
{
    /// <summary>
    /// Interaction logic for CommunicationDetailsView.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            InitializeComponent();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type is ignored; IsPaused is true exactly when the view is not
            // visible.
            if (DataContext is IViewModel vm)
                vm.IsPaused = !IsVisible;
        }
    }
}
