/*
 * Backs the alarm list tab. It holds an observable collection of alarm view models, a selection, a
 * filter string with an active-filter flag, commands that act on the list, and an event for newly
 * received alarms.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.BottomTabs.AlarmList
{
    public interface IViewModel
    {
        IAlarmViewModel SelectedEntry { get; set; }

        bool IsFilterActive { get; }

        ObservableCollection<IAlarmViewModel> Alarms { get; }

        bool AutoPanOnClick { get; set; }

        ICommand AcknowledgeAllInView { get; }

        ICommand ExportAlarmList { get; }

        string FilterString { get; set; }

        ICommand ManuallyDeactivate { get; }

        ICommand ClearList { get; }

        /// <summary>
        /// This is a plain Action event, so handlers receive no arguments describing the alarm.
        /// </summary>
        event Action NewAlarmReceived;
    }
}
