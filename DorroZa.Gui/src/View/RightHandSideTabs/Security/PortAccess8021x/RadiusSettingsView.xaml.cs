/*
 * Code-behind for the 802.1X RADIUS settings view; it only loads its XAML markup and holds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.PortAccess8021x
{
    /// <summary>
    /// Interaction logic for RadiusSettingsView.xaml
    /// </summary>
    public partial class RadiusSettingsView : UserControl
    {
        public RadiusSettingsView()
        {
            InitializeComponent();
        }
    }
}
