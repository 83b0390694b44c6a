/*
 * User control that does nothing but load its XAML layout on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.DeviceAccess
{
    public partial class View : UserControl
    {
        public View()
        {
            InitializeComponent();
        }
    }
}
