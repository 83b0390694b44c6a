/*
 * Dialog view for this reports namespace, which does nothing but load its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.Reports
{
    public partial class GenerationDialogView : DialogView
    {
        public GenerationDialogView()
        {
            InitializeComponent();
        }
    }
}
