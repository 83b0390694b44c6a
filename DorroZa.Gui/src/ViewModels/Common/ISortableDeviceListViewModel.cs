/*
 * Backs a list of editable devices with a selection, lock and busy flags, and move-up, move-down
 * and remove commands. AddCompleted is an event for the end of an add. AnalyzeIssues is a settable
 * function that maps a known node to a sequence of issues, and the list also offers two HasAny
 * issue flags and a ReanalyzeIssues call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common
{
    public interface ISortableDeviceListViewModel
    {
        event EventHandler<EventArgs> AddCompleted;

        Func<IKnownDeviceNode, IEnumerable<Issue>> AnalyzeIssues { get; set; }

        bool HasAnyIssue { get; }

        bool HasAnyBlockingIssue { get; }

        ObservableCollection<IDeviceViewModel> Devices { get; set; }

        ObservableCollection<IDeviceViewModel> SelectedDevices { get; set; }

        bool IsLocked { get; set; }

        bool IsBusy { get; set; }

        ICommand MoveUp { get; }

        ICommand MoveDown { get; }

        ICommand Remove { get; }

        void ReanalyzeIssues();

        /// <summary>
        /// The predicate receives the current device view models and a candidate node and returns a
        /// bool. CanAddSelectedNodesToSelection takes a predicate of exactly the same type, so one
        /// function can drive both calls.
        /// </summary>
        void AddSelectedNodesToSelection(Func<IEnumerable<IDeviceViewModel>, IKnownDeviceNode, bool> predicate);

        bool CanAddSelectedNodesToSelection(
            Func<IEnumerable<IDeviceViewModel>, IKnownDeviceNode, bool> predicate);

        void RemoveAll();

        Func<IDeviceViewModel, string, string> DevicePropertyValidator { get; set; }
    }
}
