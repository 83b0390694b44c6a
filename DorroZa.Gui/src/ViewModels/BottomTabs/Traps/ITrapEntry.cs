/*
 * Exposes one trap for the trap list: a timestamp string, the device address, hostname, location
 * and label, the OID details and severity, a selection flag, and an address string for sorting.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.BottomTabs.Traps
{
    public interface ITrapEntry
    {
        string Timestamp { get; }

        IPAddress DeviceAddress { get; }

        string Hostname { get; }

        string Location { get; }

        string Label { get; }

        IEnumerable<OidTuple> Details { get; }

        SeverityCode Severity { get; }

        bool IsSelected { get; set; }

        string SortableIpAddress { get; }
    }
}
