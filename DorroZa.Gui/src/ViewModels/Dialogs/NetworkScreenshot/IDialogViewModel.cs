/*
 * Dialog view model exposing one captured network bitmap.
 */
using System.Windows.Media.Imaging;

namespace DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        BitmapSource ScreenShot { get; }
    }
}
