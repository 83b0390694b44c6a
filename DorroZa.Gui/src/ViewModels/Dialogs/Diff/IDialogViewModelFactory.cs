/*
 * Creates a diff view model from the diff text plus a whenDisposed callback.
 */
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.Diff
{
    public interface IDialogViewModelFactory
    {
        IDialogViewModel Create(string diffContent, Action whenDisposed);
    }
}
