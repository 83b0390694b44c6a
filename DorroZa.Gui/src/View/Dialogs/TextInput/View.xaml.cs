/*
 * Code-behind that only loads this user control's XAML.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.TextInput
{
    public partial class View : UserControl
    {

        public View()
        {
            InitializeComponent();
        }
    }
}
