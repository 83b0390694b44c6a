/*
 * Simulates a firmware upgrade within one write transaction. It finds the device owning the
 * reference's address, reports ten progress steps, and then stores the firmware's version on the
 * device when that version is valid.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.Talrono;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Reports the upload in ten steps, then records the firmware's version on the device.
    /// </summary>
    public class SimulatedTalronoFirmwareService : IFirmwareService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedTalronoFirmwareService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }
            m_simulatorApplication = simulatorApplication;
        }

        /// <summary>
        /// Everything runs inside the write transaction, so uploadCallback is called while that
        /// transaction is open, on the caller's thread and with no real delay.
        /// </summary>
        public void Upgrade(IDeviceReference deviceReference, FirmwareFile firmware, Action<long, long> uploadCallback, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                // The first callback argument is always 10000, and the second rises 1000, 2000, …
                // 10000 over the ten calls.
                for (int i = 0; i < 10; i++)
                {
                    // Checked before each step; cancelling throws OperationCanceledException and
                    // leaves FirmwareVersion unchanged, even though earlier steps were already
                    // reported.
                    cancellationToken.ThrowIfCancellationRequested();
                    uploadCallback(10 * 1000, (i + 1) * 1000);
                }

                // As with 4.x upgrades, a missing or invalid version leaves the model unchanged.
                if (firmware.Version != null && firmware.Version.IsValid)
                {
                    device.FirmwareVersion = firmware.Version;
                }
            }
        }
    }
}
