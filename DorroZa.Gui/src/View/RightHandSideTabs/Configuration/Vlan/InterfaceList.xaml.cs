/*
 * Code-behind for the Vlan InterfaceList control; the constructor just calls InitializeComponent
 * to build its XAML content.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Vlan
{
    /// <summary>
    /// Interaction logic for InterfaceList.xaml
    /// </summary>
    public partial class InterfaceList : UserControl
    {
        public InterfaceList()
        {
            InitializeComponent();
        }
    }
}
