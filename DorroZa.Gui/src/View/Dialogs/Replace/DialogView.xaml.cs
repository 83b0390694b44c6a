/*
 * Code-behind that only loads this dialog view's XAML.
 */
using System.Windows;

namespace DorroZa.Gui.View.Dialogs.Replace
{
    public partial class DialogView : Dialogs.DialogView
    {

        public DialogView()
        {
            InitializeComponent();
        }
    }
}
