/*
 * Code-behind for the CPU configuration tab; it only loads its XAML and inherits
 * ValidatingUserControl's behaviour.
 */
using DorroZa.Gui.Controls;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.Cpu
{
    public partial class View : ValidatingUserControl
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
