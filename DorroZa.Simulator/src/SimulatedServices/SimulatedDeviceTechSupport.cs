/*
 * Serves tech-support download requests for simulated devices. It finds the device that has an
 * interface whose IP matches the URI host, then writes a bundled sample archive into the target
 * folder. All of this runs inside a read transaction on the simulator application, so the topology
 * is only read and never changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedDeviceTechSupport
        : IDeviceTechSupport
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedDeviceTechSupport(
            ISimulatorApplication simulatorApplication
            )
        {
            if (simulatorApplication == null) { throw new ArgumentNullException(nameof(simulatorApplication)); }

            m_simulatorApplication = simulatorApplication;
        }
        public void Download(Uri uri, string adminPassword, string targetPath, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // The URI host is compared as text with the string form of each interface address,
                // so a host given as a name rather than an IP literal matches no device.
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && i.Address.IpAddress.ToString() == uri.Host));
                if (device == null) { throw new ApplicationException(string.Format("No such simulated host: {0}", uri.Host)); }

                using (var manifestStream = typeof(SimulatedDeviceTechSupport).Assembly.GetManifestResourceStream("DorroZa.Simulator.Resources.sample_tech_support.tar.gz"))
                {
                    var location = device.Location ?? "(no location set)";
                    var hostname = device.Hostname ?? "(no hostname set)";
                    var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmm");

                    // The file name joins location, hostname and a local timestamp to the minute,
                    // e.g. "Lab_sw1_<yyyyMMdd_HHmm> (simulated).tar.gz". FileMode.Create replaces
                    // any existing file with the same name.
                    using (var outputStream = new FileStream(Path.Combine(targetPath, $"{location}_{hostname}_{timestamp} (simulated).tar.gz"), FileMode.Create, FileAccess.Write))
                    {
                        manifestStream.CopyTo(outputStream);
                    }
                }
            }
        }
    }
}
