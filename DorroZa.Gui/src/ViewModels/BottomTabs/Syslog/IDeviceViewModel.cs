/*
 * Represents one device seen in syslog traffic, identified by its address and optionally by a
 * hostname and location. Messages come in through ProcessMessage. LineAddedToLogContent passes the
 * device and a string to its handlers, and UpdateModel swaps in a device node.
 */
using System;
using System.Net;
using DorroZa.ApplicationServices.Syslog;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.Syslog
{
    public interface IDeviceViewModel
    {
        IPAddress Address { get; }

        bool HasBothHostnameAndLocation { get; }

        bool HasOnlyHostname { get; }

        string Hostname { get; }

        string Location { get; }

        bool IsSelected { get; set; }

        event Action<IDeviceViewModel, string> LineAddedToLogContent;

        IDeviceNode Model { get; }

        void ProcessMessage(Message message);

        void UpdateModel(IDeviceNode node);

        string TakeInitialLogContent();
    }
}
