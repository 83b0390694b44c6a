/*
 * Code-behind for the diagnostics view; its constructor only loads the XAML layout.
 */
using DevExpress.Xpf.Editors;
using System.Windows.Controls;
using DorroZa.Gui.ViewModels.Diagnostics;

namespace DorroZa.Gui.View.Diagnostics
{
    /// <summary>
    ///     Interaction logic for View.xaml
    /// </summary>
    public partial class View
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
