/*
 * Drives the search box's results popup from the keyboard, the mouse and focus. Typing opens the
 * popup when there is text and closes it when the box is empty, losing focus closes it, and the
 * arrow keys move the selection in the result list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DorroZa.Gui.View
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class SearchView
    {
        public SearchView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Up, Down and Return are consumed so the text box does not act on them; Up and Down move
        /// through the results and wrap at both ends.
        /// </summary>
        private void SearchBoxPreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Return)
            {
                e.Handled = true;

                // With no results the keys are still consumed, but nothing changes and the popup
                // stays as it was.
                if (SearchResultListBox.Items.Count > 0)
                {
                    if (SearchResultListBox.SelectedItem == null)
                    {
                        // The first press of any of the three keys selects the first result
                        // instead of moving.
                        SearchResultListBox.SelectedItem = SearchResultListBox.Items[0];
                    }
                    else
                    {
                        // Return keeps the current index, so it only reopens the popup on the same
                        // selection.
                        var index = SearchResultListBox.Items.IndexOf(SearchResultListBox.SelectedItem);

                        if (e.Key == Key.Down)
                            index++;
                        else if (e.Key == Key.Up)
                            index--;

                        // Example with 5 results: Down from index 4 gives 5, which wraps to 0, and
                        // Up from 0 gives -1, which wraps to 4.
                        if (index < 0)
                            index = SearchResultListBox.Items.Count - 1;
                        else if (index >= SearchResultListBox.Items.Count)
                            index = 0;

                        SearchResultListBox.SelectedIndex = index;
                    }

                    SearchResultListBox.UpdateLayout();
                    Popup.IsOpen = true;
                }
            }
            else if (e.Key == Key.Escape)
                Popup.IsOpen = false;
        }

        private void SearchResultPreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return in the list is consumed here and only closes the popup.
                e.Handled = true;
                Popup.IsOpen = false;
            }
            else if (e.Key == Key.Escape)
                Popup.IsOpen = false;
        }

        private void SearchResultMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Popup.IsOpen = true;
        }

        private void SearchBoxLostFocus(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
        }

        private void SearchBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box again with text in it reopens the popup that losing focus closed.
            if (SearchTextBox.Text.Length > 0 && !Popup.IsOpen)
                Popup.IsOpen = true;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchTextBox.Text.Length > 0 && !Popup.IsOpen)
                Popup.IsOpen = true;
            else if (SearchTextBox.Text.Length == 0 && Popup.IsOpen)
                Popup.IsOpen = false;
        }
    }
}
