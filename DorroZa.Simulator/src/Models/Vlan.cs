/*
 * Models a VLAN by its id, an optional device interface, a priority, an IGMP snooping flag, and
 * the ports it spans, each marked tagged or untagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Simulator.Models
{
    public class Vlan
    {
        private readonly IList<VlanPortConfiguration> m_portConfigurations;

        public Vlan(uint vid, DeviceInterface @interface, IEnumerable<VlanPortConfiguration> portConfigurations)
        {
            if (portConfigurations == null)
            {
                throw new ArgumentNullException("portConfigurations");
            }
            Vid = vid;
            Interface = @interface;
            // ToList copies the sequence once, so later changes to the caller's collection, or a
            // lazy query over it, do not alter this VLAN's ports.
            m_portConfigurations = portConfigurations.ToList();
        }

        public uint Vid { get; }

        /// <summary>
        /// A new VLAN starts with priority disabled and IGMP snooping off.
        /// </summary>
        public VlanPriority Priority { get; set; } = VlanPriority.Disabled;

        public bool IgmpSnoopingEnabled { get; set; }

        public IEnumerable<VlanPortConfiguration> PortConfigurations => m_portConfigurations;

        public DeviceInterface Interface { get; set; }

    }

    public class VlanPortConfiguration
    {
        public enum PortMode
        {
            Tagged,
            Untagged,
        }

        public VlanPortConfiguration(Port port, PortMode portMode)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }

            this.Port = port;
            this.Mode = portMode;
        }

        public Port Port { get; }

        public PortMode Mode { get; }
    }
}
