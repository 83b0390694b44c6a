/*
 * Code-behind for the header view; its constructor only loads the XAML-defined layout.
 */
using System.Diagnostics.CodeAnalysis;

namespace DorroZa.Gui.View
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class HeaderView
    {
        public HeaderView()
        {
            InitializeComponent();
        }
    }
}
