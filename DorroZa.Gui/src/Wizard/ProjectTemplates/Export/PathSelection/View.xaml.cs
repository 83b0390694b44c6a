/*
 * Code-behind for the export path-selection wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export.PathSelection
{
    public partial class View
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
