/*
 * Declares the device view used by the alarm code: its id, address, hostname, location, LLDP
 * chassis id, credentials, firmware version, family, model and a read-only collection of ports.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IDevice
    {
        Guid Id { get; }
        IPAddress IPAddress { get; }
        string Hostname { get; }
        string Location { get; }
        LldpChassisId ChassisId { get; }
        string AdminPassword { get; }
        string SnmpReadCommunity { get; }
        /// <summary>
        /// Fully qualified so that it names DorroZa.Common.Version and not System.Version, since
        /// both namespaces are imported.
        /// </summary>
        DorroZa.Common.Version FirmwareVersion { get; }
        IReadOnlyCollection<IPort> Ports { get; }

        string Family { get; }
        string Model { get; }
    }
}
