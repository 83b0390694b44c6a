/*
 * Dialog view that loads its XAML layout and opens a clicked hyperlink's absolute URI by starting
 * a new process for it.
 */
using System.Windows;
using System.Diagnostics;
using System.Windows.Navigation;

namespace DorroZa.Gui.View.Dialogs.About
{
    public partial class DialogView : Dialogs.DialogView
    {
        public DialogView()
        {
            InitializeComponent();
        }

        //https://stackoverflow.com/questions/12830854/wpf-open-hyperlink-in-browser
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hyperlink from also trying its own navigation.
            e.Handled = true;
        }
    }
}
