/*
 * Exposes one alarm for the alarm list: its number, timestamp, optional duration, device address,
 * hostname, location and label, its active and acknowledged state, and the service alarm and
 * network node it wraps.
 */
using System;
using System.Net;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.AlarmList
{
    public interface IAlarmViewModel
    {
        uint Number { get; }

        DateTime Timestamp { get; }

        /// <summary>
        /// The duration is nullable, so an alarm may carry none.
        /// </summary>
        TimeSpan? Duration { get; }

        IPAddress DeviceAddress { get; }

        string Hostname { get; }

        string Location { get; }

        string Label { get; }

        bool IsActive { get; }

        IAlarm ServiceObject { get; }

        string SortableIpAddress { get; }

        bool IsAcknowledged { get; set; }

        INetworkNode NetworkNode { get; }

        bool MatchesSearchTerm(string searchExpression);

        void Cleanup();
    }
}
