/*
 * Opens a connection details popup at the mouse when the button's data context is an aggregate
 * port connection view model; any other click does nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties;

namespace DorroZa.Gui.View.PhysicalNetwork
{
    public partial class ConnectionInfoButton
    {
        public ConnectionInfoButton()
        {
            InitializeComponent();
        }

        [SuppressMessage ("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="e", Justification="Required by event handler")]
        private void ConnectionInfoButton_OnClick (object sender, RoutedEventArgs e)
        {
            var model = (sender as FrameworkElement)?.DataContext as IAggregatePortConnectionViewModel;
            if (model != null)
            {
                var edge = UIHelper.FindParent<ConnectionEdgeControl>(this);
                // This is true when the edge or either end is missing, or when the source is at or
                // right of the target. For example, source X 300 and target X 100 give true, so
                // the factory receives false.
                bool displayOnLeft = edge == null || edge.Source == null || edge.Target == null || edge.Source.GetPosition().X >= edge.Target.GetPosition().X;
                // With StaysOpen false, a click outside the popup closes it.
                var connectionPopup = new ConnectionPopup
                {
                    DataContext = ServiceLocator.Current.GetInstance<IConnectionViewModelFactory>().Create(model.Model, !displayOnLeft), 
                    Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint,
                    IsOpen = true, 
                    StaysOpen = false
                };
            }
        }
    }
}
