using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Rstp
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            // Loads the XAML markup; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
