/*
 * Code-behind for the 802.1X device view; it only loads its XAML markup and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.PortAccess8021x
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        public DeviceView()
        {
            InitializeComponent();
        }
    }
}
