/*
 * Code-behind for the CLI tab that switches the script text box between a single-line form and a
 * multi-line form, following a toggle button's checked state.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.Cli
{
    public partial class View : UserControl
    {
        public View()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the named controls exist, and the box starts in
            // the form that matches the toggle's initial state.
            UpdateScriptBox();
        }

        private void ScriptBoxToggleChanged(
            object sender,
            RoutedEventArgs e)
        {
            UpdateScriptBox();
        }

        private void UpdateScriptBox()
        {
            // A null (indeterminate) IsChecked counts as collapsed.
            bool expanded =
                ScriptBoxToggle.IsChecked.HasValue &&
                ScriptBoxToggle.IsChecked.Value;

            if (expanded)
            {
                ScriptTextBox.Height = 100;
                ScriptTextBox.AcceptsReturn = true;
                ScriptTextBox.TextWrapping = TextWrapping.Wrap;
                ScriptTextBox.VerticalScrollBarVisibility =
                    ScrollBarVisibility.Auto;
            }
            else
            {
                ScriptTextBox.Height = 18;
                ScriptTextBox.AcceptsReturn = false;
                // The local value is cleared rather than set, so wrapping falls back to whatever
                // style or default applies.
                ScriptTextBox.ClearValue(TextBox.TextWrappingProperty);
                ScriptTextBox.VerticalScrollBarVisibility =
                    ScrollBarVisibility.Hidden;
            }
        }
    }
}
