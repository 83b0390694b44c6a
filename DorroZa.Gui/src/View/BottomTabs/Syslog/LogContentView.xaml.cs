/*
 * Shows one device's log in a text box, seeded with earlier text and extended line by line,
 * keeping the newest line scrolled into view.
 */
using System.Windows;

namespace DorroZa.Gui.View.BottomTabs.Syslog
{
    /// <summary>
    /// Interaction logic for LogContentView.xaml
    /// </summary>
    public partial class LogContentView
    {
        public LogContentView(string initialLogContent)
        {
            InitializeComponent();
            TextBox.Text = initialLogContent;
            TextBox.ScrollToEnd();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Syslog tab hides and shows these views as the selected device changes, so each
            // visibility flip scrolls back to the end.
            TextBox.ScrollToEnd();
        }

        public void AppendText(string line)
        {
            TextBox.AppendText(line);
            TextBox.AppendText("\r\n");
            TextBox.ScrollToEnd();
        }
    }
}
