/*
 * Window showing the help text it is given, with the system information icon as its window icon.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DorroZa.Gui.View.Dialogs
{

    public partial class HelpDialog : Window
    {

        public HelpDialog(string helpText)
        {
            // Set before InitializeComponent because the property raises no change notification.
            HelpText = helpText;

            InitializeComponent();

            Icon = Imaging.CreateBitmapSourceFromHIcon(
                SystemIcons.Information.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        public string HelpText { get; }
    }
}
