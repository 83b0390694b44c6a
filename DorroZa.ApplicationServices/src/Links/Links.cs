/*
 * Declares link status values numbered explicitly from 1 to 7, and a monitor event that carries a
 * time, a device address, an LLDP port id and the link status.
 */
using System;
using System.Net;

namespace DorroZa.ApplicationServices.Links
{
    public enum LinkStatus
    {
        Up = 1,
        Down = 2,
        Testing = 3,
        Unknown = 4,
        Dormant = 5,
        NotPresent = 6,
        LowerLevelDown = 7
    }

    public interface ILinkMonitor
    {
        event Action<DateTime, IPAddress, DorroZa.Common.LldpPortId, LinkStatus> LinkChangedEvent;
    }
}
