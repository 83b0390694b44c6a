using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Frnt
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        /// <summary>
        /// No logic beyond loading the XAML-defined layout.
        /// </summary>
        public View()
        {
            InitializeComponent();
        }
    }
}
