/*
 * Reads and writes the SHDSL settings of a simulated device, translating between the topology's
 * Shdsl model and the service contract types. GetConfiguration holds a read transaction and
 * SetConfiguration a write transaction. Both find the device by matching the reference's IP to an
 * addressed interface, and both throw IOException if nothing matches or the device has no SHDSL
 * data. In both directions, whether Paf has a value picks the device configuration type, and
 * whether a port has a CO configuration picks CO or CPE. Enum values cross over by member name, so
 * each pair of enums has to share names.
 */
namespace DorroZa.Simulator.SimulatedServices
{
    using System;
    using System.IO;
    using System.Linq;
    using DorroZa.Services;
    using DorroZa.Services.TaldeVik.Shdsl;
    using DorroZa.Simulator.Models;
    using PortConfiguration = DorroZa.Services.TaldeVik.Shdsl.PortConfiguration;
    using PortStatus = DorroZa.Services.TaldeVik.Shdsl.PortStatus;

    public class SimulatedShdslService : IService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedShdslService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null) { throw new ArgumentNullException("simulatorApplication"); }

            m_simulatorApplication = simulatorApplication;
        }

        public Status GetConfiguration(IDeviceReference deviceReference)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // If several devices share the IP, the first one with a matching address is used.
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null)
                {
                    throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress));
                }
                if (device.Shdsl == null)
                {
                    throw new IOException(string.Format("Device with IP address {0} is not an SHDSL device", deviceReference.IpAddress));
                }

                DeviceConfiguration deviceConfiguration;
                // A null Paf means the device is not PAF capable and gets a plain
                // DeviceConfiguration. Otherwise the PAF-capable subtype carries the stored flag.
                if (!device.Shdsl.Paf.HasValue)
                {
                    deviceConfiguration = new DeviceConfiguration();
                }
                else
                {
                    deviceConfiguration = new PafCapableDeviceConfiguration() { Paf = device.Shdsl.Paf.Value };
                }
                deviceConfiguration.IsTurboCapable = device.Shdsl.IsTurboCapable;
                // Only DSL ports with a single port name get a configuration. ToDictionary throws
                // if two of them share a name.
                deviceConfiguration.PortConfigurations = device.Ports.Where(p => p.Type == DorroZa.Common.PortType.Dsl).Where(p => p.PortName is DorroZa.Common.SingleTaldeVikPortName).ToDictionary(p => (DorroZa.Common.SingleTaldeVikPortName)p.PortName, p =>
                    {
                        PortConfiguration portConfiguration;
                        // A port without a CO configuration is reported as the CPE side. A port
                        // with one also has its link rate and noise margin converted.
                        if (p.Shdsl.CoConfiguration == null)
                        {
                            portConfiguration = new CpePortConfiguration();
                        }
                        else
                        {
                            portConfiguration = new CoPortConfiguration()
                            {
                                LinkRate = ToServiceObject(p.Shdsl.CoConfiguration.LinkRate),
                                NoiseMargin = ToServiceObject(p.Shdsl.CoConfiguration.NoiseMargin)
                            };
                        }
                        // These settings are copied for CO and CPE ports alike.
                        portConfiguration.Emf = p.Shdsl.Emf;
                        portConfiguration.LowJitter = p.Shdsl.LowJitter;
                        portConfiguration.GhsThreshold = ToServiceObject(p.Shdsl.GhsThreshold);
                        return portConfiguration;
                    });

                // PortStatuses covers every port with a single port name; other ports are left out.
                return new Status()
                {
                    Configuration = deviceConfiguration,
                    PortStatuses = device.Ports.Where(p => p.PortName is DorroZa.Common.SingleTaldeVikPortName).ToDictionary(p => (DorroZa.Common.SingleTaldeVikPortName)p.PortName, p => new PortStatus() { IsLinkUp = p.Connection != null })
                };
            }
        }

        /// <summary>
        /// The type tests run in order: auto, then turbo auto, and anything else is cast to the
        /// manual kind, keeping its rate in kbit/s. Another subtype throws on the cast, and null
        /// throws when the rate is read.
        /// </summary>
        private LinkRate ToServiceObject(ShdslLinkRate value)
        {
            if (value is ShdslAutoLinkRate)
            {
                return new AutoLinkRate();
            }
            else if (value is ShdslTurboAutoLinkRate)
            {
                return new TurboAutoLinkRate();
            }
            else
            {
                var manualLinkRate = (ShdslManualLinkRate)value;
                return new ManualLinkRate() { KiloBitsPerSecond = manualLinkRate.KiloBitsPerSecond };
            }
        }

        private NoiseMargin ToServiceObject(ShdslNoiseMargin value)
        {
            // Converts by name: the model value's name is parsed into NoiseMargin, and Enum.Parse
            // throws ArgumentException if no member has that name.
            return (NoiseMargin)(Enum.Parse(typeof(NoiseMargin), value.ToString()));
        }

        private GhsThreshold ToServiceObject(ShdslGhsThreshold shdslGhsThreshold)
        {
            return (GhsThreshold)(Enum.Parse(typeof(GhsThreshold), shdslGhsThreshold.ToString()));
        }

        /// <summary>
        /// Only ports listed in the configuration change; other ports keep their settings. The
        /// device's IsTurboCapable stays as it is, because the input's value is not written.
        /// </summary>
        public void SetConfiguration(IDeviceReference deviceReference, DeviceConfiguration deviceConfiguration)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null)
                {
                    throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress));
                }
                if (device.Shdsl == null)
                {
                    throw new IOException(string.Format("Device with IP address {0} is not an SHDSL device", deviceReference.IpAddress));
                }

                if (deviceConfiguration is PafCapableDeviceConfiguration)
                {
                    // A PAF-capable configuration stores its flag. Any other type clears Paf, so
                    // the next GetConfiguration returns a plain DeviceConfiguration.
                    device.Shdsl.Paf = new bool?(((PafCapableDeviceConfiguration)deviceConfiguration).Paf);
                }
                else
                {
                    device.Shdsl.Paf = null;
                }

                foreach (var portName in deviceConfiguration.PortConfigurations.Keys)
                {
                    PortConfiguration portConfiguration = deviceConfiguration.PortConfigurations[portName];
                    // Single throws if no port, or more than one, has a name equal to the key, so
                    // every key has to name an existing port.
                    var port = device.Ports.Single(p => object.Equals(p.PortName, portName));
                    // A CO configuration replaces the port's CO settings with a fresh copy. Any
                    // other kind clears them, which makes the port read back as CPE.
                    var coPortConfiguration = portConfiguration as CoPortConfiguration;
                    if (coPortConfiguration != null)
                    {
                        port.Shdsl.CoConfiguration = new ShdslCoConfiguration()
                        {
                            LinkRate = FromServiceObject(coPortConfiguration.LinkRate),
                            NoiseMargin = FromServiceObject(coPortConfiguration.NoiseMargin)
                        };
                    }
                    else
                    {
                        port.Shdsl.CoConfiguration = null;
                    }
                    port.Shdsl.Emf = portConfiguration.Emf;
                    port.Shdsl.LowJitter = portConfiguration.LowJitter;
                    port.Shdsl.GhsThreshold = FromServiceObject(portConfiguration.GhsThreshold);
                }
            }
        }
        /// <summary>
        /// Mirrors the read-side conversion: auto and turbo auto map by type, and anything else is
        /// cast to ManualLinkRate and keeps its rate.
        /// </summary>
        private ShdslLinkRate FromServiceObject(LinkRate value)
        {
            if (value is AutoLinkRate)
            {
                return new ShdslAutoLinkRate();
            }
            else if (value is TurboAutoLinkRate)
            {
                return new ShdslTurboAutoLinkRate();
            }
            else
            {
                var manualLinkRate = (ManualLinkRate)value;
                return new ShdslManualLinkRate() { KiloBitsPerSecond = manualLinkRate.KiloBitsPerSecond };
            }
        }

        private ShdslNoiseMargin FromServiceObject(NoiseMargin value)
        {
            return (ShdslNoiseMargin)(Enum.Parse(typeof(ShdslNoiseMargin), value.ToString()));
        }

        /// <summary>
        /// Parses the service value's name into ShdslGhsThreshold and throws ArgumentException when
        /// no member matches.
        /// </summary>
        private ShdslGhsThreshold FromServiceObject(GhsThreshold shdslGhsThreshold)
        {
            return (ShdslGhsThreshold)(Enum.Parse(typeof(ShdslGhsThreshold), shdslGhsThreshold.ToString()));
        }
    }
}
