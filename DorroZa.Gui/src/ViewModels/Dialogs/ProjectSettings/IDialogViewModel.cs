/*
 * Project settings dialog wrapping one settings editor and an Apply command.
 */
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        IViewModel ProjectViewModel { get; }
        ICommand Apply { get; }
    }
}
