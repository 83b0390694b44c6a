/*
 * Row model linking an owning device id and an IP address to a communication summary. Each setter
 * raises a change notification only when the value really changes. It also exposes a fixed-width
 * hex form of the address that orders correctly under plain string comparison.
 */
using System;
using System.Linq;
using System.Net;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public class SummaryMap : WeViewModelBase, ISummaryMap
    {
        private Guid m_owningDeviceId;
        private IPAddress m_ipAddress;
        private ICommunicationSummary m_portSummary;

        public Guid OwningDeviceId
        {
            set
            {
                if (Equals(m_owningDeviceId, value))
                    return;
                m_owningDeviceId = value;
                RaisePropertyChanged(nameof(OwningDeviceId));
            }
            get { return m_owningDeviceId; }
        }

        public IPAddress IpAddress
        {
            get { return m_ipAddress; }
            set
            {
                if (Equals(m_ipAddress, value))
                    return;
                m_ipAddress = value;
                // SortableIpAddress is derived from IpAddress, so its bindings are told to refresh
                // here as well.
                RaisePropertyChanged(nameof(SortableIpAddress));
                RaisePropertyChanged(nameof(IpAddress));
            }
        }

        public ICommunicationSummary PortSummary
        {
            get { return m_portSummary; }
            set
            {
                if (Equals(m_portSummary, value))
                    return;
                m_portSummary = value;
                RaisePropertyChanged(nameof(PortSummary));
            }
        }

        private static string MakeSortable(IPAddress ipAddress)
        {
            return string.Join("", ipAddress.GetAddressBytes().Select(b => b.ToString("X2")));
        }

        public string SortableIpAddress => MakeSortable(IpAddress);
    }
}
