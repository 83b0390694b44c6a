/*
 * User control for one settings section, which only loads its XAML layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.Dialogs.ApplicationSettings
{
    public partial class AdvancedSettingsView : UserControl
    {
        public AdvancedSettingsView()
        {
            InitializeComponent();
        }
    }
}
