/*
 * Exposes each simulated device's CPU limit through the CPU limit service interface by reading and
 * writing the simulator topology. Each call finds the device by matching the reference's IP
 * address against its interface addresses, inside a read or write transaction from the simulator
 * application, and throws IOException when no device matches. Values are translated between the
 * service Configuration and the model CpuLimit, with speed and unit carried only in Manual mode.
 */
using System;
using System.IO;
using System.Linq;
using DorroZa.Services.TaldeVik.CPU;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedCpuLimitService : ICpuLimitService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedCpuLimitService(ISimulatorApplication simulatorApplication)
        {
            // Rejecting null here lets every later call use the field without checking it.
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }

            m_simulatorApplication = simulatorApplication;
        }

        public Services.TaldeVik.CPU.Configuration GetConfiguration(Services.IDeviceReference deviceReference)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // The first device with a matching interface wins, so if two devices share an IP
                // the earlier one in Devices is used. Interfaces with no address are skipped, and
                // the static Equals also tolerates a null IpAddress.
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null)
                {
                    throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress));
                }

                return ToConfiguration(device.CpuLimit);
            }
        }

        public void SetConfiguration(Services.IDeviceReference deviceReference, Services.TaldeVik.CPU.Configuration configuration)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                // The lookup and the assignment below both run before the write transaction is
                // disposed.
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null)
                {
                    throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress));
                }

                // A new CpuLimit object replaces the device's existing one rather than having its
                // fields edited.
                device.CpuLimit = FromConfiguration(configuration);
            }
        }

        private Services.TaldeVik.CPU.Configuration ToConfiguration(CpuLimit cpuLimit)
        {
            var configuration = new Services.TaldeVik.CPU.Configuration
            {
                CpuLimitMode = cpuLimit.Mode
            };

            // CpuSpeedLimit is only filled in for Manual; callers must expect it to be null in
            // every other mode.
            if (cpuLimit.Mode == CpuLimitMode.Manual)
            {
                // The model's unit and speed are copied as they are, with no conversion.
                configuration.CpuSpeedLimit = new CpuSpeedLimit
                {
                    Unit = cpuLimit.Unit,
                    Speed = cpuLimit.Speed
                };
            }

            return configuration;
        }

        private CpuLimit FromConfiguration(Services.TaldeVik.CPU.Configuration configuration)
        {
            var cpuLimit = new CpuLimit
            {
                Mode = configuration.CpuLimitMode,
            };

            // Speed and unit are copied only when the mode is Manual, so a disabled or other mode
            // leaves them at their defaults and configuration.CpuSpeedLimit may then be null.
            if (cpuLimit.Mode == CpuLimitMode.Manual)
            {
                // In Manual mode, configuration.CpuSpeedLimit must be non-null or this line
                // throws.
                cpuLimit.Unit = configuration.CpuSpeedLimit.Unit;
                cpuLimit.Speed = configuration.CpuSpeedLimit.Speed;
            }

            return cpuLimit;
        }
    }
}
