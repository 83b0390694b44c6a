/*
 * Code-behind for the configuration baseline view; it only loads its XAML markup and holds no
 * logic of its own.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// Interaction logic for ConfigurationBaselineView.xaml
    /// </summary>
    public partial class ConfigurationBaselineView : UserControl
    {
        public ConfigurationBaselineView()
        {
            InitializeComponent();
        }
    }
}
