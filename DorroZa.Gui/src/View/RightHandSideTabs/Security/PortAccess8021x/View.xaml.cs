using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.PortAccess8021x
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            // This builds the list and the detail spinner.
            InitializeComponent();
        }
    }
}
