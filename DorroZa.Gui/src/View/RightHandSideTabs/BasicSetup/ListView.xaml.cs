using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.BasicSetup
{
    /// <summary>
    /// Interaction logic for ListView.xaml
    /// </summary>
    public partial class ListView : UserControl
    {
        public ListView()
        {
            // This builds TheListView and attaches the multi-select behaviour.
            InitializeComponent();
        }

    }

}
