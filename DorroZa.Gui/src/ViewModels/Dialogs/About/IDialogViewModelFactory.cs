/*
 * Creates About dialog view models; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.About
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create();
    }
}
