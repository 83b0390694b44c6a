/*
 * Dialog view that, when WindowWasLoaded runs, tells an IPreviewDialogViewModel data context that
 * the dialog has loaded.
 */
using System.Windows;
using DorroZa.Gui.ViewModels.Dialogs.Reports;

namespace DorroZa.Gui.View.Dialogs.Reports
{
    public partial class PreviewDialog : DialogView
    {
        public PreviewDialog()
        {
            InitializeComponent();
        }

        private void WindowWasLoaded(object sender, RoutedEventArgs e)
        {
            // Any other DataContext, or none at all, makes the handler do nothing.
            if (!(DataContext is IPreviewDialogViewModel dataContext))
                return;

            dataContext.DialogWasLoaded();
        }
    }
}
