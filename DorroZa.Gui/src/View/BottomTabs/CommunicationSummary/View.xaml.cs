/*
 * Pauses the bound view model while the view is hidden and resumes it when the view is shown
 * again.
 */
using System.Windows;
using System.Windows.Controls;
using DorroZa.Gui.Controls;
using DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary;

namespace DorroZa.Gui.View.BottomTabs.CommunicationSummary
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View
        {
        public View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads IsVisible rather than e.NewValue, and does nothing when DataContext is not this
        /// tab's view model.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as IViewModel;
            if (vm != null)
                vm.IsPaused = !IsVisible;
        }
    }
}
