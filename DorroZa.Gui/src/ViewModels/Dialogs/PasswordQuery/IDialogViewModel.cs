/*
 * Minimal dialog contract that only collects a password string.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.PasswordQuery
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        string Password { get; set; }
    }
}
