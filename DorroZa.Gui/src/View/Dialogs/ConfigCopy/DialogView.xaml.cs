/*
 * Dialog view whose code-behind does nothing beyond loading the XAML layout in its constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace DorroZa.Gui.View.Dialogs.ConfigCopy
{
    public partial class DialogView : Dialogs.DialogView
    {
        public DialogView()
        {
            InitializeComponent();
        }
    }
}
