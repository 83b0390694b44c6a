using System.Windows.Controls;

namespace DorroZa.Gui.View.Filtering
{
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : UserControl
    {
        public Menu()
        {
            // This builds the tree from Menu.xaml. Named elements stay null until it runs.
            InitializeComponent();
        }
    }
}
