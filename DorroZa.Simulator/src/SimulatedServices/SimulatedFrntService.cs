/*
 * Implements the FRNT service against the simulator's in-memory topology. Both GetStatus and
 * SetConfiguration pick the first topology device that has an interface whose address matches the
 * reference's IP address, and each works inside a read or write transaction opened on the shared
 * simulator application. GetStatus turns the device's Frnt model and ports into service objects
 * through GetConfigurationFromTopology. SetConfiguration goes the other way and rebuilds the Frnt
 * model from a service Configuration, resolving port names against the device's own ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Frnt;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedFrntService
        : IFrntService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedFrntService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }

            m_simulatorApplication = simulatorApplication;
        }

        public Status GetStatus(IDeviceReference deviceReference)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // The lookup and every conversion below run inside the read transaction, and
                // ToList builds the port list before the transaction is disposed.
                Models.Device device = m_simulatorApplication.Topology.Devices.FirstOrDefault(
                    d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new System.IO.IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                return new Status
                {
                    Configuration = GetConfigurationFromTopology(device),
                    AvailablePorts = device.Ports.Select(
                        p => new DorroZa.Services.TaldeVik.Frnt.Port
                        {
                            Name = (DorroZa.Common.SingleTaldeVikPortName)p.PortName
                        }).ToList()
                };
            }
        }

        private Configuration GetConfigurationFromTopology(Models.Device device)
        {
            // A device with no Frnt model reports a null Configuration rather than an empty one,
            // matching SetConfiguration, which clears Frnt when given null.
            if (device.Frnt == null) { return null; }

            return new Configuration
            {
                Mode = device.Frnt.Mode,
                PortMName = device.Frnt.PortM == null ? null : (DorroZa.Common.SingleTaldeVikPortName)device.Frnt.PortM.PortName,
                PortNName = device.Frnt.PortN == null ? null : (DorroZa.Common.SingleTaldeVikPortName)device.Frnt.PortN.PortName,
                Coupling = device.Frnt.RiCoUplinks.Any() == false
                    ? null
                    : new Coupling
                {
                    Uplinks = new HashSet<Uplink>(device.Frnt.RiCoUplinks.Select(u => new Uplink
                    {
                        PortName = (DorroZa.Common.SingleTaldeVikPortName)u.Port.PortName,
                        Priority = u.Priority
                    }))
                }
            };
        }

        public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                Models.Device device = m_simulatorApplication.Topology.Devices.FirstOrDefault(
                    d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new System.IO.IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                // A null configuration removes FRNT from the device entirely.
                if (configuration == null)
                {
                    device.Frnt = null;
                    return;
                }

                // Single throws if a named port is absent or matches more than once, so an unknown
                // name aborts the update before device.Frnt is replaced.
                var portM = configuration.PortMName == null ? null : device.Ports.Single(p => Equals(p.PortName, configuration.PortMName));
                var portN = configuration.PortNName == null ? null : device.Ports.Single(p => Equals(p.PortName, configuration.PortNName));

                // Ports are packed to the front. With both names set the model gets (M, N). With
                // only PortNName set, port N becomes the first port and the second is null, so
                // M=null and N=port 2 gives (port 2, null).
                device.Frnt = new Simulator.Models.Frnt(configuration.Mode,
                    portM ?? portN,
                    portM == null ? null : portN);

                // Without Coupling, the new Frnt keeps whatever RiCoUplinks its constructor set;
                // with Coupling, each uplink's port name is resolved with Single like M and N.
                if (configuration.Coupling != null)
                {
                    device.Frnt.RiCoUplinks = configuration.Coupling.Uplinks.Select(
                        u => new Simulator.Models.RiCoUplink(device.Ports.Single(p => Equals(p.PortName, u.PortName)), u.Priority))
                        .ToList();
                }
            }
        }

        public void PersistConfiguration(IDeviceReference deviceReference)
        {
        }
    }
}
