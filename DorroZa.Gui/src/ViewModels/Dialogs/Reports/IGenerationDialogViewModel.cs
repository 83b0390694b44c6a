/*
 * Report generation progress dialog with status text, an Abort command, and Hide and ShowMessage.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.Reports
{
    using System.Windows.Input;

    public interface IGenerationDialogViewModel : IDialogViewModelBase
    {
        ICommand Abort { get; }
        string Status { get; }

        void Hide();
        void ShowMessage(string message);
    }
}
