using System.Windows.Controls;

namespace DorroZa.Gui.View.BottomTabs.Simulator
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public View()
        {
            InitializeComponent();
        }
    }
}
