/*
 * Read-only diff text view model that is disposable.
 */
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.Diff
{
    public interface IDialogViewModel : IDialogViewModelBase, IDisposable
    {
        string DiffContent { get; }
    }
}
