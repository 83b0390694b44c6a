/*
 * Code-behind for the 802.1X VLAN view; it only loads its XAML markup and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.PortAccess8021x
{
    /// <summary>
    /// Interaction logic for VlanView.xaml
    /// </summary>
    public partial class VlanView : UserControl
    {
        public VlanView()
        {
            InitializeComponent();
        }
    }
}
