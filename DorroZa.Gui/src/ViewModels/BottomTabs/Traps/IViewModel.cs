/*
 * Backs the trap list tab. It holds observable entries and a selected entry whose OID and value
 * pairs are exposed, auto-pan and auto-scroll switches, and commands to export, clear, copy
 * details and select and pan to the node.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.BottomTabs.Traps
{
    public interface IViewModel
    {
        ObservableCollection<ITrapEntry> Database { get; }

        ITrapEntry SelectedEntry { get; set; }

        bool AutoPanOnClick { get; set; }

        IEnumerable<IOidValuePair> SelectedOidValuePairs { get; }

        ICommand ExportTrapList { get; }

        ICommand ClearTrapList { get; }

        bool AutoScroll { get; set; }

        ICommand SelectAndPanToSelectedNode { get; }

        ICommand CopyDetails { get; }
    }
}
