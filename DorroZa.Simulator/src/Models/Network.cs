/*
 * Derives IP subnets from a topology on demand: it keeps only a reference to the topology and
 * regroups host and device interfaces by network address each time Subnets is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class Network
    {
        private readonly Topology m_topology;

        public Network(Topology topology)
        {
            if (topology == null)
                throw new ArgumentNullException(nameof(topology));

            m_topology = topology;
        }

        /// <summary>
        /// Per-address accumulator of the interfaces found so far, kept separately for device and
        /// host interfaces.
        /// </summary>
        private class InterfaceList
        {
            public IList<DeviceInterface> DeviceInterfaces { get; } = new List<DeviceInterface>();
            public IList<HostInterface> HostInterfaces { get; } = new List<HostInterface>();
        }

        public IList<Subnet> Subnets
        {
            get
            {
                // Keys rely on CidrAddress equality and hashing, so two interfaces share a Subnet
                // only when their NetworkAddress values compare equal.
                var addresses = new Dictionary<CidrAddress, InterfaceList>();

                foreach (var hostInterface in m_topology.DorroZaHost.Interfaces)
                {
                    InterfaceList interfaceList;
                    if (!addresses.TryGetValue(hostInterface.Address.NetworkAddress, out interfaceList))
                    {
                        addresses.Add(hostInterface.Address.NetworkAddress, interfaceList = new InterfaceList());
                    }
                    interfaceList.HostInterfaces.Add(hostInterface);
                }

                foreach (var device in m_topology.Devices)
                {
                    foreach (var deviceInterface in device.Interfaces)
                    {
                        InterfaceList interfaceList;
                        if (!addresses.TryGetValue(deviceInterface.Address.NetworkAddress, out interfaceList))
                        {
                            addresses.Add(deviceInterface.Address.NetworkAddress, interfaceList = new InterfaceList());
                        }
                        interfaceList.DeviceInterfaces.Add(deviceInterface);
                    }
                }

                // Each read returns new Subnet objects; one host interface and two device
                // interfaces with equal NetworkAddress give one Subnet holding two device
                // interfaces and one host interface.
                return addresses.Select(kvp => new Subnet(kvp.Key, kvp.Value.DeviceInterfaces, kvp.Value.HostInterfaces)).ToList();
            }
        }
    }
}
