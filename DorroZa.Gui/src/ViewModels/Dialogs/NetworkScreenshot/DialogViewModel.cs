/*
 * Wraps a bitmap so a dialog can show it. The factory passes the image through unchanged, and null
 * is not rejected.
 */
using System.Windows.Media.Imaging;

namespace DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        public DialogViewModel(BitmapSource screenShot)
        {
            ScreenShot = screenShot;
        }

        public BitmapSource ScreenShot { get; }
    }

    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        public IDialogViewModel Create(BitmapSource screenShot)
        {
            return new DialogViewModel(screenShot);
        }
    }
}
