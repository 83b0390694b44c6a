/*
 * Management hardening view derived from ValidatingUserControl rather than UserControl; its
 * constructor does nothing beyond loading the XAML markup.
 */
using System.Windows.Controls;
using DorroZa.Gui.Controls;
using DorroZa.Gui.Controls.Spinners;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.Hardening.Management
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : ValidatingUserControl
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
