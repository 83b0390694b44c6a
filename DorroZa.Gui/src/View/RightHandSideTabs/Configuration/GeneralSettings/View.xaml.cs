/*
 * Code-behind for the general settings tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.GeneralSettings
{
    public partial class View : UserControl
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
