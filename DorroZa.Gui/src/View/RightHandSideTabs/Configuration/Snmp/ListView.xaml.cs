using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Snmp
{
    /// <summary>
    /// Interaction logic for ListView.xaml
    /// </summary>
    public partial class ListView : UserControl
    {
        public ListView()
        {
            // Loads the XAML markup; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
