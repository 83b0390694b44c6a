/*
 * Settings dialog built on ValidatingDialog, whose own code only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.ApplicationSettings
{
    public partial class DialogView : ValidatingDialog
    {
        public DialogView()
        {
            InitializeComponent();
        }
    }
}
