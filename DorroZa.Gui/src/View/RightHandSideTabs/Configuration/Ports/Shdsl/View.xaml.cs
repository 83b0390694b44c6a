/*
 * Code-behind for the Shdsl port configuration tab; it only loads its XAML and inherits
 * ValidatingUserControl's behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using DorroZa.Gui.Controls;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public partial class View : ValidatingUserControl
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
