/*
 * Code-behind for DeviceBaselineView under configuration baselines; the constructor only calls
 * InitializeComponent to load its XAML-defined content.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// Interaction logic for DeviceBaselineView.xaml
    /// </summary>
    public partial class DeviceBaselineView : UserControl
    {
        public DeviceBaselineView()
        {
            InitializeComponent();
        }
    }
}
