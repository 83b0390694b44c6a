/*
 * Describes one host network interface by name, CIDR address and MAC, all required and read-only
 * after construction; only the owning DorroZaHost can change, and Network groups these interfaces
 * into subnets.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class HostInterface
    {
        public HostInterface(string name, CidrAddress address, MacAddress mac)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            if (mac == null)
                throw new ArgumentNullException(nameof(mac));

            Name = name;
            Address = address;
            Mac = mac;
        }

        /// <summary>
        /// Filled in by the DorroZaHost constructor that receives this interface.
        /// </summary>
        public DorroZaHost DorroZaHost { get; set; }
        public string Name { get; }
        public CidrAddress Address { get; }
        public MacAddress Mac { get; }
    }
}
