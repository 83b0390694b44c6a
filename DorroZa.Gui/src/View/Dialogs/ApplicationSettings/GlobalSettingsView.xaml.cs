/*
 * User control for another settings section that only runs InitializeComponent on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.ApplicationSettings
{
    public partial class GlobalSettingsView : UserControl
    {
        public GlobalSettingsView()
        {
            InitializeComponent();
        }
    }
}
