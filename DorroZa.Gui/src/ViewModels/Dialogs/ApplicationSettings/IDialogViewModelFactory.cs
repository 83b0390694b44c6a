/*
 * Creates application settings dialogs; Create takes no arguments.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create();
    }
}
