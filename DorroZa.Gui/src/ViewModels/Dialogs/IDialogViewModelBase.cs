/*
 * Base contract for dialog view models: two settable close commands, a CanClose check and a
 * DidClose callback.
 */
using System.Windows;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs
{
    public interface IDialogViewModelBase
    {
        ICommand CloseDialog { get; set; }

        ICommand CloseDialogWithResult { get; set; }

        bool CanClose { get; }

        void DidClose();
    }
}
