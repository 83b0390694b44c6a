/*
 * Ties the host, the devices and the physical cabling into one model, and gives each topology a
 * Network view that computes subnets from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Simulator.Models
{
    public class Topology
    {
        public Topology(DorroZaHost dorroZaHost, IEnumerable<Device> devices, PhysicalNetwork physicalNetwork)
        {
            if (dorroZaHost == null)
                throw new ArgumentNullException(nameof(dorroZaHost));
            if (devices == null)
                throw new ArgumentNullException(nameof(devices));
            if (physicalNetwork == null)
                throw new ArgumentNullException(nameof(physicalNetwork));

            DorroZaHost = dorroZaHost;
            Devices = devices.ToList();
            PhysicalNetwork = physicalNetwork;
            // Built last with a back-reference; Network reads DorroZaHost and Devices only when
            // Subnets is read, so devices added later to Devices are included.
            Network = new Network(this);
        }

        public DorroZaHost DorroZaHost { get; }
        public IList<Device> Devices { get; }
        public PhysicalNetwork PhysicalNetwork { get; }
        public Network Network { get; }

        /// <summary>
        /// Gives a topology with no host interfaces, devices or connections, whose Network yields
        /// an empty subnet list.
        /// </summary>
        public static Topology MakeEmpty()
        {
            return new Topology(new DorroZaHost(new HostInterface[0]), new Device[0], new PhysicalNetwork(new Connection[0], new DorroZaConnection[0]));
        }
    }
}
