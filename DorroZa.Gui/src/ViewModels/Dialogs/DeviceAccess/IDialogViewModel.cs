/*
 * Device access dialog holding one editor view model and a modification flag.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        IViewModel ViewModel { get; }
        bool IsModified { get; }
    }
}
