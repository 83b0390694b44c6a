/*
 * Gathers the view models for the device list, traps, alarms, communication summary, attachments
 * and syslog tabs. Two flags say whether alarm monitoring and the syslog server are enabled.
 */
namespace DorroZa.Gui.ViewModels.BottomTabs
{
    public interface IViewModel
    {
        DeviceList.IViewModel DeviceList { get; }

        Traps.IViewModel Traps { get; }

        AlarmList.IViewModel AlarmList { get; }

        CommunicationSummary.IViewModel CommunicationSummary { get; }

        ProjectAttachments.IViewModel ProjectAttachments { get; }

        Syslog.IViewModel Syslog { get; }

        bool AlarmMonitoringEnabled { get; }

        bool SyslogServerEnabled { get; }
    }
}
