/*
 * Code-behind for the explorer view; it only loads its XAML components.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.LogicalNetwork.Explorer
{

    public partial class View
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
