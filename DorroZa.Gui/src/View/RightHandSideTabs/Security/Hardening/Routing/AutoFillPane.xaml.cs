/*
 * Routing hardening AutoFillPane, derived from ValidatingUserControl; its constructor only calls
 * InitializeComponent to build the XAML-defined content.
 */
using System.Windows.Controls;
using DorroZa.Gui.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.Hardening.Routing
{
    /// <summary>
    /// Interaction logic for AutoFillPane.xaml
    /// </summary>
    public partial class AutoFillPane : ValidatingUserControl
    {
        public AutoFillPane()
        {
            InitializeComponent();
        }
    }
}
