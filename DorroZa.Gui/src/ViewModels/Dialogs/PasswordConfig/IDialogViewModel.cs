/*
 * Project password dialog: the current, new and confirmation fields, whether a password already
 * exists, a computed strength and acceptance flag, and SetPassword to commit.
 */
using System.Windows.Input;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.Dialogs.PasswordConfig
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        bool ProjectIsCurrentlyPasswordProtected { get; }
        string CurrentPassword { get; set; }
        string NewPassword { get; set; }
        string ConfirmedNewPassword { get; set; }
        bool IsNewPasswordAccepted { get; }

        ICommand SetPassword { get; }

        PasswordStrength PasswordStrength { get; }
    }
}
