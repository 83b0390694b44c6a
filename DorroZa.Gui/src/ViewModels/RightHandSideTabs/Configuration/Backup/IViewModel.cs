/*
 * Describes the backup tab: a sortable device list with backup, add-selected and remove-all
 * commands.
 */
using System.Windows.Input;
using DorroZa.Gui.ViewModels.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Backup
{
    public interface IViewModel
    {
        ISortableDeviceListViewModel ListVM { get; }

        ICommand Backup { get; }

        ICommand AddSelected { get; }
        ICommand RemoveAll { get; }
    }
}
