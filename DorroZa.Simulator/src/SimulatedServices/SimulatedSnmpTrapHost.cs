/*
 * Simulates an SNMP trap receiver. SendTrap stands in for a device sending a trap, and TrapEvent
 * is raised only when one of that device's three trap hosts equals a DorroZa host interface
 * address. Start, Stop and Dispose do nothing, and ServerThreadFailed is never raised here.
 * SimulatedSnmpClientFactory keeps the simulator application given to its constructor.
 */
using System;
using System.Linq;
using System.Net;
using SnmpSharpNet;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedSnmpTrapHost : ISnmpTrapHost
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedSnmpTrapHost(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            m_simulatorApplication = simulatorApplication;
        }

        public void Dispose()
        {
        }

        public event Action<DateTime, IPAddress, Oid, VbCollection> TrapEvent;

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public event Action<Exception> ServerThreadFailed;

        public void SendTrap(DateTime timestamp, IPAddress source, Oid trapOid, VbCollection vbCollection)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // SingleOrDefault throws if two devices share the source address. A source that no
                // device owns raises ArgumentException naming that address.
                var device = m_simulatorApplication.Topology.Devices.SingleOrDefault(d => d.Interfaces.Any(i => Equals(i.Address.IpAddress, source)));
                if (device == null)
                {
                    throw new ArgumentException(String.Format("No such device {0}", source));
                }
                // When device.Snmp is null, every trap host is null, which matches no non-null
                // interface address, so the trap is dropped rather than failing.
                var isValidTarget = m_simulatorApplication.Topology.DorroZaHost.Interfaces.Any(i => Equals(i.Address.IpAddress, device.Snmp?.TrapHost1) || Equals(i.Address.IpAddress, device.Snmp?.TrapHost2) || Equals(i.Address.IpAddress, device.Snmp?.TrapHost3));
                if (isValidTarget)
                {
                    // Handlers run while the read transaction is still held.
                    TrapEvent?.Invoke(timestamp, source, trapOid, vbCollection);
                }
            }
        }
    }

    public partial class SimulatedSnmpClientFactory : ISnmpClientFactory
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedSnmpClientFactory(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            m_simulatorApplication = simulatorApplication;
        }
    }
}
