/*
 * Code-behind that only loads this validating dialog's XAML.
 */
using System.Windows;

namespace DorroZa.Gui.View.Dialogs.ProjectSettings
{
    public partial class DialogView : ValidatingDialog
    {

        public DialogView()
        {
            InitializeComponent();
        }
    }
}
