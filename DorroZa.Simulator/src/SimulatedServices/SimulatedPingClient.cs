/*
 * Answers pings from the simulated topology: an address replies if it belongs to a DorroZa host
 * interface or to any device interface. The timeout is not used, and the check runs inside a read
 * transaction.
 */
using System;
using System.Linq;
using System.Net;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedPingClient : IPingClient
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedPingClient(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            m_simulatorApplication = simulatorApplication;
        }

        public bool Ping(IPAddress ipAddress, TimeSpan timeout)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // Host interfaces are checked first, so a host address succeeds without scanning
                // the devices.
                if (m_simulatorApplication.Topology.DorroZaHost.Interfaces.Any(i => i.Address.IpAddress.Equals(ipAddress)))
                {
                    return true;
                }
                return m_simulatorApplication.Topology.Devices.Any(d => d.Interfaces.Any(i => i.Address.IpAddress.Equals(ipAddress)));
            }
        }
    }
}
