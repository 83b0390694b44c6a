/*
 * Moves a simulated device's address in the model under a write transaction and reports completion
 * synchronously through an already completed task.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.Talrono;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Gives the interface holding the reference's address the new address and netmask, so later
    /// lookups must use the new address.
    /// </summary>
    public class SimulatedTalronoAddressService : IAddressService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedTalronoAddressService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }
            m_simulatorApplication = simulatorApplication;
        }

        /// <summary>
        /// The token is ignored. An unknown address throws IOException from this call itself, not
        /// through the returned task, so callers see it before any await.
        /// </summary>
        public Task SetAddressAsync(IDeviceReference device, IPAddress newIPAddress, IPAddress newNetmask, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                // The first interface with that address across all devices is changed; the
                // device's other interfaces keep their addresses.
                var @interface = m_simulatorApplication.Topology.Devices
                    .SelectMany(d => d.Interfaces)
                    .FirstOrDefault(i => i.Address != null && Equals(i.Address.IpAddress, device.IpAddress));
                if (@interface == null) { throw new IOException(string.Format("No device with IP address {0} found.", device.IpAddress)); }

                // Replaces the whole address, prefix included, so the old address no longer finds
                // the device.
                @interface.Address = new CidrAddress(newIPAddress, newNetmask);
            }

            return Task.CompletedTask;
        }
    }
}
