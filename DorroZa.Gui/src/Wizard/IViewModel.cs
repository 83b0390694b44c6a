/*
 * Declares the wizard dialog's view model: Cancel, Next and Close commands with visibility flags,
 * busy state, the current page with its change event, the page number out of the total, and a
 * title.
 */
using System;
using System.Windows.Input;
using DorroZa.Gui.ViewModels.Dialogs;

namespace DorroZa.Gui.Wizard
{
    public interface IViewModel : IDialogViewModelBase
    {
        bool IsCancelVisible { get; }
        bool IsNextVisible { get; }
        bool IsCloseVisible { get; }

        bool IsBusy { get; }

        ICommand Cancel { get; }
        ICommand Next { get; }
        ICommand Close { get; }

        IPage CurrentPage { get; }
        event Action<IPage> CurrentPageChanged;

        int PageNumber { get; }
        int TotalPageCount { get; }

        string Title { get; }
    }
}
