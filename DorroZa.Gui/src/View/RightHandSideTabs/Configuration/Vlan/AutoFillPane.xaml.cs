/*
 * Code-behind for the Vlan AutoFillPane; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Vlan
{
    /// <summary>
    /// Interaction logic for AutoFillPane.xaml
    /// </summary>
    public partial class AutoFillPane : UserControl
    {
        public AutoFillPane()
        {
            InitializeComponent();
        }
    }
}
