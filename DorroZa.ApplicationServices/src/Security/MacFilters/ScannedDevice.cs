/*
 * Plain data holder for one scanned device: location, chassis ID, host name, IP address, device
 * model, scanned ports, an LLDP flag and an error message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Security.MacFilters
{
    public class ScannedDevice
    {
        public string Location { get; set; }
        public LldpChassisId ChassisId { get; set; }
        public string HostName { get; set; }
        public IPAddress IpAddress { get; set; }
        public IVendorDeviceNode DeviceModel { get; set; }
        /// <summary>
        /// Get-only and created empty, so callers add ports to this list rather than replacing it.
        /// </summary>
        public IList<ScannedPort> Ports { get; } = new List<ScannedPort>();
        public bool IsLldpEnabled { get; set; }
        public String ErrorMessage { get; set; }
    }
}
