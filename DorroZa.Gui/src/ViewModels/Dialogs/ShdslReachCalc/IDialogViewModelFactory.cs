/*
 * Creates reach calculator dialogs; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create();
    }
}
