/*
 * Second dialog view in this namespace, which likewise only loads its XAML layout.
 */
using System.Windows;

namespace DorroZa.Gui.View.Dialogs.AddConnection
{

    public partial class DorroZaDialogView : Dialogs.DialogView
    {

        public DorroZaDialogView()
        {
            InitializeComponent();
        }
    }
}
