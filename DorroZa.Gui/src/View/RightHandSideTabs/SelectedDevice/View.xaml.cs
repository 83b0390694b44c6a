using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.SelectedDevice
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            // This builds HeaderText and BackupList.
            InitializeComponent();
        }
    }
}
