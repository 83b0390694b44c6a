/*
 * Dialog view whose code-behind only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.NetworkScreenshot
{
    public partial class DialogView : Dialogs.DialogView
    {
        public DialogView()
        {
            InitializeComponent();
        }
    }
}
