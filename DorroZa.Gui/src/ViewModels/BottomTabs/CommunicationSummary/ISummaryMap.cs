/*
 * Ties a device id and an IP address to a communication summary, and adds a string form of the
 * address used for sorting.
 */
using System;
using System.Net;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public interface ISummaryMap
    {
        Guid OwningDeviceId { get; set; }

        IPAddress IpAddress { get; set; }

        ICommunicationSummary PortSummary { get; set; }

        string SortableIpAddress { get; }
    }
}
