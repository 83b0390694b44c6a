/*
 * Copies SNMP community and trap-host settings between a simulated device's Snmp model and the
 * service Configuration type. Both methods pick the device by the first interface whose address
 * equals the reference's IP, and throw an IOException with no message when there is none. Reads
 * use a read transaction and writes use a write transaction. A null Snmp model and a null
 * Configuration correspond to each other in both directions.
 */
using System;
using System.IO;
using System.Linq;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Snmp;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedSnmpService
        : ISnmpService
    {
        /// <summary>
        /// Supplies the topology, plus the read and write transactions that guard each access to it
        /// in this class.
        /// </summary>
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedSnmpService(
            ISimulatorApplication simulatorApplication
        )
        {
            if (simulatorApplication == null) { throw new ArgumentNullException(nameof(simulatorApplication)); }

            m_simulatorApplication = simulatorApplication;
        }

        public Configuration GetConfiguration(IDeviceReference deviceReference)
        {
            using (m_simulatorApplication.BeginReadTransaction())            
            { 
                var matchingDevice = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress,deviceReference.IpAddress)));

                // Reached when no device interface has the requested IP.
                if (matchingDevice == null) { throw new IOException(); }

                // A device with no SNMP model is reported as a null configuration, not as an empty
                // one.
                if (matchingDevice.Snmp == null) { return null; }

                return new DorroZa.Services.TaldeVik.Snmp.Configuration
                {
                    ReadOnlyCommunity = matchingDevice.Snmp.ReadOnlyCommunity,
                    ReadWriteCommunity = matchingDevice.Snmp.ReadWriteCommunity,
                    TrapCommunity = matchingDevice.Snmp.TrapCommunity,
                    TrapHost1 = matchingDevice.Snmp.TrapHost1,
                    TrapHost2 = matchingDevice.Snmp.TrapHost2,
                    TrapHost3 = matchingDevice.Snmp.TrapHost3
                };
            }
        }

        public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var matchingDevice = 
                    m_simulatorApplication.Topology.Devices.FirstOrDefault(
                        d => d.Interfaces.Any(
                                i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (matchingDevice == null) { throw new IOException(); }

                // The whole model is replaced rather than updated field by field. Passing null
                // removes SNMP from the device, and GetConfiguration then reports it as null.
                matchingDevice.Snmp = configuration == null
                                    ? null
                                    : new DorroZa.Simulator.Models.Snmp
                                    {
                                        ReadOnlyCommunity = configuration.ReadOnlyCommunity,
                                        ReadWriteCommunity = configuration.ReadWriteCommunity,
                                        TrapCommunity = configuration.TrapCommunity,
                                        TrapHost1 = configuration.TrapHost1,
                                        TrapHost2 = configuration.TrapHost2,
                                        TrapHost3 = configuration.TrapHost3,
                                    };
            }
        }
    }
}
