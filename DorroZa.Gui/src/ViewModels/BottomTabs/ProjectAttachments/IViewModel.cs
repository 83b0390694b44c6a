/*
 * Backs the project attachments tab with an observable list of attachments and commands to import,
 * export and remove the selected ones.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Gui.ViewModels.Common;

namespace DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments
{
    public interface IViewModel
    {
        ObservableCollection<IAttachment> Attachments { get; }

        ICommand Import { get; }

        ICommand Export { get; }

        ICommand RemoveSelected { get; }
    }
}
