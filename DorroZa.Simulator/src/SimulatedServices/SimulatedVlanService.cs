/*
 * Implements the VLAN service on top of the simulator's topology model. GetConfiguration finds the
 * device by interface IP inside a read transaction and projects its ports and VLANs into service
 * objects, picking a firmware-5 or firmware-4 interface shape through MakeVlanInterface.
 * SetConfiguration works in reverse inside a write transaction: it first builds a complete list of
 * model VLANs from the service configurations and only then replaces the device's VLANs wholesale.
 * Priority values cross between the two enum types by name through ToServiceObject and
 * FromServiceObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VendorBranding;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Vlan;
using Version = DorroZa.Common.Version;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedVlanService
        : IVlanService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedVlanService(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }

            m_simulatorApplication = simulatorApplication;
        }

        public DeviceConfiguration GetConfiguration(IDeviceReference deviceReference)
        {
            return GetConfiguration(deviceReference, CancellationToken.None);
        }

        public DeviceConfiguration GetConfiguration(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                Simulator.Models.Device device = m_simulatorApplication.Topology.Devices.FirstOrDefault(
                    d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                // Each model port maps to exactly one service Port, so the tagged, untagged and
                // unconfigured lists below share instances with AllPorts. ToDictionary throws if
                // the same port key appears twice.
                Dictionary<Simulator.Models.Port, Services.TaldeVik.Vlan.Port> allPorts = device.Ports.ToDictionary(p => p, p => new Services.TaldeVik.Vlan.Port
                {
                    PortName = (DorroZa.Common.SingleTaldeVikPortName)p.PortName, PortId = p.LldpPortId
                });

                return new DeviceConfiguration
                {
                    AllPorts = allPorts.Values.ToList(),
                    Configurations = device.Vlans.Select(vlan => new Services.TaldeVik.Vlan.Configuration
                    {
                        Name = string.Format("vlan{0}", vlan.Vid), 
                        Vid = vlan.Vid,
                        TaggedPorts = vlan.PortConfigurations
                            .Where(pc => pc.Mode == Simulator.Models.VlanPortConfiguration.PortMode.Tagged)
                            .Select(pc => allPorts[pc.Port])
                            .ToList(),
                        UntaggedPorts = vlan.PortConfigurations
                            .Where(pc => pc.Mode == Simulator.Models.VlanPortConfiguration.PortMode.Untagged)
                            .Select(pc => allPorts[pc.Port])
                            .ToList(),
                        UnconfiguredPorts = allPorts
                            .Where(kvp => vlan.PortConfigurations.All(pc => pc.Port.Id != kvp.Key.Id))
                            .Select(kvp => kvp.Value)
                            .ToList(),
                        IgmpSnoopingEnabled = vlan.IgmpSnoopingEnabled,
                        Priority = ToServiceObject(vlan.Priority),
                        Interface = MakeVlanInterface(device, vlan.Interface)
                    }).ToList()
                };
            }
        }

        private Services.TaldeVik.Vlan.Interface MakeVlanInterface(Simulator.Models.Device device,
            Simulator.Models.DeviceInterface vlanInterface)
        {
            // With no model interface, a disabled placeholder is returned in the shape that fits
            // the firmware version, so every path yields a non-null Interface.
            if (vlanInterface == null)
            {
                if (device.FirmwareVersion.Fullfills(Version.Version5))
                {
                    return new TaldeVik5XInterface
                    {
                        Distance = 1,
                        IsEnabled = false,
                        Addresses = new CidrAddress[0],
                        IsLinkLocalAddressEnabled = true
                    };
                }

                return new TaldeVik4XInterface
                {
                    Distance = 1,
                    IsEnabled = false,
                };
            }

            // The 5.x shape carries an address list, which holds the single model address when one
            // is present; the 4.x shape below uses a primary address and no secondary.
            if (device.FirmwareVersion.Fullfills(Version.Version5))
            {
                return new TaldeVik5XInterface
                {
                    Distance = 1,
                    IsEnabled = true,
                    IsLinkLocalAddressEnabled = true,
                    Addresses = vlanInterface.Address != null
                        ? new[] { vlanInterface.Address }
                        : new CidrAddress[0],
                    IsSshEnabled = vlanInterface.IsSshEnabled,
                    IsHttpEnabled = vlanInterface.IsHttpEnabled,
                    IsHttpsEnabled = vlanInterface.IsHttpsEnabled,
                    IsSnmpEnabled = vlanInterface.IsSnmpEnabled,
                    IsTelnetEnabled = vlanInterface.IsTelnetEnabled
                };
            }

            // The primary address is copied even when null, whereas the 5.x branch turns a null
            // address into an empty list.
            return new TaldeVik4XInterface
            {
                Distance = 1,
                IsEnabled = true,
                IsIpAddressEnabled = true,
                PrimaryAddress = vlanInterface.Address,
                SecondaryAddress = null,
                IsSshEnabled = vlanInterface.IsSshEnabled,
                IsHttpEnabled = vlanInterface.IsHttpEnabled,
                IsHttpsEnabled = vlanInterface.IsHttpsEnabled,
                IsIpConfigEnabled = vlanInterface.IsIpConfigEnabled,
                IsSnmpEnabled = vlanInterface.IsSnmpEnabled,
                IsTelnetEnabled = vlanInterface.IsTelnetEnabled
            };
        }

        private VlanPriority ToServiceObject(Simulator.Models.VlanPriority vlanPriority)
        {
            // Conversion goes by member name, so both enums must share names; a name missing from
            // the target type makes Enum.Parse throw ArgumentException.
            return (VlanPriority) Enum.Parse(typeof (VlanPriority), vlanPriority.ToString());
        }

        public SetVlanConfigurationsResults SetConfiguration(IDeviceReference deviceReference, IList<Services.TaldeVik.Vlan.Configuration> deviceVlanConfigurations)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                Simulator.Models.Device device = m_simulatorApplication.Topology.Devices.FirstOrDefault(
                    d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
                if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }

                // All new VLANs are built first. If a port lookup or cast in the loop throws, it
                // does so before device.Vlans is touched, so the previous VLANs stay in place.
                var vlans = new List<Simulator.Models.Vlan>();

                foreach (var deviceVlanConfiguration in deviceVlanConfigurations)
                {
                    Simulator.Models.DeviceInterface newDeviceInterface = null;
                    // A missing or disabled interface yields a VLAN with no model DeviceInterface.
                    if (deviceVlanConfiguration.Interface != null && deviceVlanConfiguration.Interface.IsEnabled)
                    {
                        // The 4.x shape adds an interface only when its IP address is enabled,
                        // taking the primary address, or the secondary if the primary is null.
                        if (deviceVlanConfiguration.Interface is TaldeVik4XInterface)
                        {
                            var ipConfiguration = (TaldeVik4XInterface) deviceVlanConfiguration.Interface;

                            newDeviceInterface = !ipConfiguration.IsIpAddressEnabled
                                ? null
                                : new Simulator.Models.DeviceInterface(deviceVlanConfiguration.Name,
                                    ipConfiguration.PrimaryAddress ?? ipConfiguration.SecondaryAddress);
                        }
                        else
                        {
                            // Any interface that is not the 4.x type is cast to the 5.x type, and
                            // another type throws InvalidCastException. Only the first address is
                            // kept, and an empty list yields no interface.
                            var ipConfiguration = (TaldeVik5XInterface) deviceVlanConfiguration.Interface;
                            newDeviceInterface = !ipConfiguration.Addresses.Any()
                                ? null
                                : new Simulator.Models.DeviceInterface(deviceVlanConfiguration.Name,
                                    ipConfiguration.Addresses.First());
                        }
                    }

                    if (newDeviceInterface != null)
                    {
                        // The new interface is linked back to its owning device; the device's
                        // Interfaces collection is not changed here.
                        newDeviceInterface.Device = device;
                    }

                    // Tagged ports come first, then untagged ones. Each name is resolved with
                    // Single, which throws if the device has no port or several ports with that
                    // name, and ports listed in neither read back as unconfigured.
                    List<Simulator.Models.VlanPortConfiguration> portConfigurations =
                        deviceVlanConfiguration.TaggedPorts.Select(
                            taggedPort => new Simulator.Models.VlanPortConfiguration(
                                device.Ports.Single(p => Equals(p.PortName, taggedPort.PortName)),
                                Simulator.Models.VlanPortConfiguration.PortMode.Tagged))
                            .ToList();

                    portConfigurations.AddRange(
                        deviceVlanConfiguration.UntaggedPorts.Select(
                            untaggedPort => new Simulator.Models.VlanPortConfiguration(
                                device.Ports.Single(p => Equals(p.PortName, untaggedPort.PortName)),
                                Simulator.Models.VlanPortConfiguration.PortMode.Untagged)));

                    vlans.Add(new Simulator.Models.Vlan(deviceVlanConfiguration.Vid, newDeviceInterface, portConfigurations)
                    {
                        IgmpSnoopingEnabled = deviceVlanConfiguration.IgmpSnoopingEnabled,
                        Priority = FromServiceObject(deviceVlanConfiguration.Priority)
                    });
                }

                // Clearing and refilling replaces the VLAN set wholesale, so any VLAN missing from
                // the request is deleted, and an empty request removes every VLAN.
                device.Vlans.Clear();

                foreach (var vlan in vlans)
                {
                    device.Vlans.Add(vlan);
                }
            }

            // Success is returned whenever no exception was thrown, and no partial outcome is
            // reported.
            return SetVlanConfigurationsResults.Success;
        }

        private Simulator.Models.VlanPriority FromServiceObject(VlanPriority vlanPriority)
        {
            // Does the reverse of ToServiceObject and follows the same name-matching rule.
            return (Simulator.Models.VlanPriority) Enum.Parse(typeof (Simulator.Models.VlanPriority),
                vlanPriority.ToString());
        }
    }
}
