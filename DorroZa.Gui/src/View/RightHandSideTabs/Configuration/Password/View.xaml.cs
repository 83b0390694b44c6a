/*
 * Code-behind for the password configuration tab; it only loads its XAML and inherits
 * ValidatingUserControl's behaviour.
 */
using System.Windows.Controls;
using DorroZa.Gui.Controls;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Password
{
    public partial class View : ValidatingUserControl
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
