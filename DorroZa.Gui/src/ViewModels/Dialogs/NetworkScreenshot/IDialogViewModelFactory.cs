/*
 * Wraps an already captured bitmap in a dialog view model.
 */
using System.Windows.Media.Imaging;

namespace DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(BitmapSource screenShot);
    }
}
