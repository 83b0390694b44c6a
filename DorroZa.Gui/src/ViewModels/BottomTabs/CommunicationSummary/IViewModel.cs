/*
 * Backs the communication summary tab. It holds an observable collection of summary entries, a
 * refresh interval picked from a list, a selection, pause and idle flags, and an export command.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public interface IViewModel
    {
        ObservableCollection<ISummaryMap> Database { get; }

        IEnumerable<Interval> AvailableRefreshIntervals { get; }

        Interval SelectedRefreshInterval { get; set; }

        ISummaryMap SelectedSummary { get; set; }

        bool IsIdle { get; }

        ICommand ExportCommunicationSummary { get; }

        bool IsPaused { get; set; }
    }
}
