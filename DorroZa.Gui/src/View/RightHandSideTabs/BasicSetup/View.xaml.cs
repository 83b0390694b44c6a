using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.BasicSetup
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            // This creates the grid declared in View.xaml.
            InitializeComponent();
        }
    }

}
