/*
 * Describes one IP interface of a device: its name, CIDR address, which management protocols it
 * accepts, and optional OSPF and RIP settings.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class DeviceInterface
    {
        public DeviceInterface(string name, CidrAddress address)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            Name = name;
            Address = address;
            // All six management protocols start enabled, so a new interface accepts HTTP, HTTPS,
            // IP config, SSH, Telnet and SNMP until a flag is cleared.
            IsHttpsEnabled = true;
            IsHttpEnabled = true;
            IsIpConfigEnabled = true;
            IsSshEnabled = true;
            IsTelnetEnabled = true;
            IsSnmpEnabled = true;
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public Device Device { get; set; }
        public string Name { get; }
        public CidrAddress Address { get; set; }
        public bool IsHttpEnabled { get; set; }
        public bool IsHttpsEnabled { get; set; }
        public bool IsIpConfigEnabled { get; set; }
        public bool IsSshEnabled { get; set; }
        public bool IsTelnetEnabled { get; set; }
        public bool IsSnmpEnabled { get; set; }
        public OspfSettings OspfSettings { get; set; }
        public RipSettings RipSettings { get; set; }
    }
}
