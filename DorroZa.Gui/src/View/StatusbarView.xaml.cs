/*
 * Code-behind for the status bar view; it only loads its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace DorroZa.Gui.View
{
    public partial class StatusbarView
    {
        public StatusbarView()
        {
            InitializeComponent();
        }
    }
}
