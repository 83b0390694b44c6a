/*
 * Backs the simulator tab. It holds a list of physical connections and a selection, which the
 * break and mend commands are named after. It also has reload and reset commands, the topology
 * definition file and whether that file is loaded, and a shortcut command.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.BottomTabs.Simulator
{
    public interface IViewModel
    {
        ICommand Reload { get; }

        ICommand Reset { get; }

        IPhysicalConnection SelectedPhysicalConnection { get; set; }

        IList<IPhysicalConnection> PhysicalConnections { get; }

        ICommand BreakSelectedPhysicalConnection { get; }

        ICommand MendSelectedPhysicalConnection { get; }

        string TopologyDefinitionFile { get; }

        bool IsTopologyDefinitionFileLoaded { get; }

        ICommand MakeShortcut { get; }
    }
}
