/*
 * Declares the SNMP tab's device list: the listed nodes, the current selection and a busy flag. It
 * also declares methods to add selected nodes, guarded by CanAddSelectedNodesToSelection, and to
 * remove or clear.
 */
using System;
using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
    public interface IList
    {
        event EventHandler<EventArgs> AddCompleted;

        ObservableCollection<IDeviceViewModel> Nodes { get; }
        ObservableCollection<IDeviceViewModel> SelectedItems { get; set; }

        bool IsBusy { get; set; }

        void AddSelectedNodesToSelection();
        bool CanAddSelectedNodesToSelection();
        void DoRemove();
        void DoClear();
    }
}
