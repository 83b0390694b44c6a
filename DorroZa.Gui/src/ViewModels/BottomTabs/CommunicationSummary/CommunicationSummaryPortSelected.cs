/*
 * Holds the port picked for a communication summary and an optional refresh interval; ToString
 * shows the device IP and port id, leaving null parts blank.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public class CommunicationSummaryPortSelected
    {
        public IPort Port { get; set; }
        public TimeSpan? RefreshInterval { get; set; }

        public override string ToString()
        {
            return
                $"(IP: {Port?.Device?.IPAddress}, PortId: {Port?.PortId})";
        }
    }
}
