/*
 * Answers the VLAN configuration read from the simulated topology. Inside a read transaction it
 * finds the device by interface address and turns each simulated VLAN into a Configuration with
 * IGMP snooping on, priority 1 and distance 1. Firmware for which Fullfills(Version5) is true gets
 * a TaldeVik5XInterface with an address list; other firmware gets a TaldeVik4XInterface with one
 * primary address. Each VLAN's ports are split into tagged, untagged and unconfigured lists. An
 * address that matches no device yields one default VLAN instead of an error.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;
using DorroZa.Services;
using Port = DorroZa.Cli.TaldeVik.Commands.Dto.Port;

namespace DorroZa.Simulator.SimulatedCommands
{
    [Simulates(typeof(DorroZa.Cli.TaldeVik.Commands.GetVlanConfigurations))]
    public class GetVlanConfigurations : ISimulatedCommand<DeviceConfiguration>
    {
        /// <summary>
        /// Every port record is reported enabled, link up, with the link-down alarm on and no RSTP
        /// data, whatever the simulated connection state. A device port lands in UnconfiguredPorts
        /// when none of the VLAN's port configurations refers to it: with ports 1 to 4 and a VLAN
        /// tagging 1 and leaving 2 untagged, the lists are [1], [2] and [3, 4]. Frnt attributes are
        /// null when the device has no Frnt; otherwise IsMPort and IsNPort mark whether the port
        /// equals the device's PortM or PortN.
        /// </summary>
        public DeviceConfiguration Execute(
            ISimulatorApplication simulatorApplication, IDeviceReference deviceReference)
        {
            // All Select queries are forced with ToList inside the initializer, so the topology is
            // read before the return leaves the using block and disposes the transaction.
            using (simulatorApplication.BeginReadTransaction())
            {
                // Unlike the other lookups, this calls Equals on the interface's own IpAddress, so
                // that address must be non-null whenever Address is set.
                var device =
                    simulatorApplication.Topology.Devices.FirstOrDefault(d =>
                        d.Interfaces.Any(i =>
                            i.Address != null &&
                            i.Address.IpAddress.Equals(deviceReference.IpAddress)));

                // The security status command throws IOException at this point. Here an unknown
                // address instead gets a single-VLAN configuration, so the caller still receives a
                // result.
                if (device == null)
                {
                    var dts = new DeviceConfiguration();

                    dts.Configurations = new List<Configuration>
                    {
                        new Configuration
                        {
                            // The default VLAN is VID 1, named vlan1, with every
                            // TaldeVik4XInterface service enabled and all port lists empty. Its
                            // primary address is the requested address with prefix length 24. The
                            // TaldeVik4XInterface shape is used whatever the firmware, since there
                            // is no device to read a version from.
                            Name = "vlan1",
                            Vid = 1,
                            Dot8021xExclusionPorts = new List<Port>(),
                            IgmpSnoopingEnabled = true,

                            Interface = new TaldeVik4XInterface
                            {
                                IsEnabled = true,
                                Distance = 1,
                                IsHttpEnabled = true,
                                IsHttpsEnabled = true,
                                IsIpAddressEnabled = true,
                                IsIpConfigEnabled = true,
                                IsSnmpEnabled = true,
                                IsSshEnabled = true,
                                IsTelnetEnabled = true,
                                PrimaryAddress = new CidrAddress(deviceReference.IpAddress, 24)
                            },
                            Priority = 1,
                            TaggedPorts = new List<Port>(),
                            UntaggedPorts = new List<Port>(),
                            UnconfiguredPorts = new List<Port>()
                        }
                    };

                    return dts;
                }

                // Builds one configuration per simulated VLAN. A VLAN without a named interface
                // falls back to "vlan" plus its VID, so VID 20 becomes "vlan20".
                return new DeviceConfiguration
                {
                    Configurations = device.Vlans.Select(v => new Configuration
                    {
                        Name = v.Interface?.Name ?? $"vlan{v.Vid}",
                        Vid = v.Vid,
                        Dot8021xExclusionPorts = new List<Port>(),
                        IgmpSnoopingEnabled = true,

                        Interface = device.FirmwareVersion.Fullfills(Common.Version.Version5)
                            ? new TaldeVik5XInterface
                            {
                                IsEnabled = true,
                                Distance = 1,
                                IsHttpEnabled = true,
                                IsHttpsEnabled = true,
                                Addresses = v.Interface?.Address != null
                                    ? new[] {v.Interface?.Address}
                                    : new CidrAddress[] { },
                                IsLinkLocalAddressEnabled = true,
                                IsSnmpEnabled = true,
                                IsSshEnabled = true
                            }
                            : (Interface) new TaldeVik4XInterface
                            {
                                // The cast to the base Interface gives both branches of the
                                // conditional a common type. In this branch PrimaryAddress stays
                                // null when the VLAN has no interface or the interface has no
                                // address, while the TaldeVik5XInterface branch gives an empty
                                // Addresses array instead. This shape also switches on IP address,
                                // IP config and Telnet, which the other shape does not set.
                                IsEnabled = true,
                                Distance = 1,
                                IsHttpEnabled = true,
                                IsHttpsEnabled = true,
                                IsIpAddressEnabled = true,
                                IsIpConfigEnabled = true,
                                IsSnmpEnabled = true,
                                IsSshEnabled = true,
                                IsTelnetEnabled = true,
                                PrimaryAddress = v.Interface?.Address
                            },
                        Priority = 1,

                        TaggedPorts = v.PortConfigurations
                            .Where(pc => pc.Mode ==
                                         Simulator.Models.VlanPortConfiguration
                                             .PortMode.Tagged)
                            .Select(pc => new Port
                            {
                                Name = (SingleTaldeVikPortName)pc.Port.PortName,
                                LldpPortId = pc.Port.LldpPortId,
                                IsEnabled = true,
                                Frnt = device.Frnt != null
                                    ? new Port.FrntAttributes
                                    {
                                        IsMPort = Equals(device.Frnt.PortM, pc.Port),
                                        IsNPort = Equals(device.Frnt.PortN, pc.Port)
                                    }
                                    : null,
                                IsLinkDownAlarmEnabled = true,
                                LinkUp = true,
                                Rstp = null
                            }).ToList(),

                        UntaggedPorts = v.PortConfigurations
                            .Where(pc => pc.Mode ==
                                         Simulator.Models.VlanPortConfiguration.PortMode.Untagged)
                            .Select(pc => new Port
                            {
                                Name = (SingleTaldeVikPortName)pc.Port.PortName,
                                LldpPortId = pc.Port.LldpPortId,
                                IsEnabled = true,
                                Frnt = device.Frnt != null
                                    ? new Port.FrntAttributes
                                    {
                                        IsMPort = Equals(device.Frnt.PortM, pc.Port),
                                        IsNPort = Equals(device.Frnt.PortN, pc.Port)
                                    }
                                    : null,
                                IsLinkDownAlarmEnabled = true,
                                LinkUp = true,
                                Rstp = null
                            }).ToList(),

                        UnconfiguredPorts = device.Ports
                            .Where(p =>
                                !v.PortConfigurations.Any(pc => Equals(pc.Port, p)))
                            .Select(p => new Port
                            {
                                Name = (SingleTaldeVikPortName)p.PortName,
                                LldpPortId = p.LldpPortId,
                                IsEnabled = true,
                                Frnt = device.Frnt != null
                                    ? new Port.FrntAttributes
                                    {
                                        IsMPort = Equals(device.Frnt.PortM, p),
                                        IsNPort = Equals(device.Frnt.PortN, p)
                                    }
                                    : null,
                                IsLinkDownAlarmEnabled = true,
                                LinkUp = true,
                                Rstp = null
                            }).ToList()
                    }).ToList()
                };
            }
        }
    }
}
