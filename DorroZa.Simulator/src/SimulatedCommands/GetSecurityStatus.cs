/*
 * Answers the security status command from the simulated topology. Inside one read transaction it
 * finds the device that owns the requested address and makes one Port record per physical port.
 * Those same records are reused in the port list and in each VLAN's assignments. SNMPv2 settings
 * come from the device's SNMP model, each VLAN's enabled services come from EnabledServices, and
 * the remaining sections are fixed empty values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus;
using DorroZa.Common;
using DorroZa.Services;
using Port = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Port;
using SnmpSettings = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp;

namespace DorroZa.Simulator.SimulatedCommands
{
    [Simulates(typeof(DorroZa.Cli.TaldeVik.Commands.SecurityStatus.GetSecurityStatus))]
    public class GetSecurityStatus : ISimulatedCommand<DeviceData>
    {
        /// <summary>
        /// Throws IOException when no interface of any device carries the reference's IP address;
        /// otherwise returns a fully built snapshot.
        /// </summary>
        public DeviceData Execute(
            ISimulatorApplication simulatorApplication, IDeviceReference deviceReference)
        {
            // Every query is forced with ToArray or ToList inside the object initializer, so all
            // topology reads finish before the return leaves the using block and disposes the
            // transaction.
            using (simulatorApplication.BeginReadTransaction())
            {
                // Takes the first device with a matching interface; interfaces without an address
                // are skipped, and the static Equals also copes with a null IpAddress.
                var device =
                    simulatorApplication.Topology.Devices.FirstOrDefault(d =>
                        d.Interfaces.Any(i =>
                            i.Address != null &&
                            Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (device == null)
                {
                    throw new IOException(
                        $"No device with IP address {deviceReference.IpAddress} found.");
                }

                // Every simulated port is enabled; a port is up when its connection is up or it
                // links to the host.
                var hostPorts = simulatorApplication.Topology.PhysicalNetwork.DorroZaConnections
                    .Select(c => c.Port).ToList();
                // Keyed by the model port so the VLAN section can fetch the same record with
                // ports[pc.Port]. A duplicate in device.Ports makes ToDictionary throw, and a VLAN
                // port configuration naming a port outside device.Ports makes that lookup throw
                // KeyNotFoundException.
                var ports = device.Ports.ToDictionary(p => p, p => new Port
                {
                    PortId = p.LldpPortId,
                    IsEnabled = true,
                    IsUp = (p.Connection?.Up ?? false) || hostPorts.Contains(p),
                    Name = p.PortName
                });

                // A device without SNMP settings reports V2 as null. Unset trap hosts are dropped,
                // so TrapHost1 and TrapHost3 set with TrapHost2 null give two addresses in that
                // order. Assigned ports are sorted by Mode != Tagged, where false sorts before
                // true and OrderBy is stable, so tagged ports come first in their original order.
                var snmp = device.Snmp;

                // The simulator models neither AAA, VPN, firewall, certificates, PPP nor SNMPv3
                // users, so those sections are reported as absent or empty.
                return new DeviceData
                {
                    Address = deviceReference.IpAddress,
                    Snmp = new SnmpSettings.Settings
                    {
                        V2 = snmp == null
                            ? null
                            : new SnmpSettings.V2Settings
                            {
                                ReadCommunity = snmp.ReadOnlyCommunity,
                                WriteCommunity = snmp.ReadWriteCommunity,
                                TrapCommunity = snmp.TrapCommunity,
                                TrapHostAddresses = new[] {snmp.TrapHost1, snmp.TrapHost2, snmp.TrapHost3}
                                    .Where(h => h != null).ToArray()
                            },
                        V3 = new SnmpSettings.V3Settings {Users = new SnmpSettings.User[0]}
                    },
                    InstalledCertificates = new Certificate[0],
                    Vlans = device.Vlans.Select(v => new Vlan
                    {
                        Vid = v.Vid,
                        EnabledServices = EnabledServices(v.Interface, device.FirmwareVersion),
                        AssignedPorts = v.PortConfigurations
                            .OrderBy(pc => pc.Mode != Models.VlanPortConfiguration.PortMode.Tagged)
                            .Select(pc => new VlanPort
                            {
                                Port = ports[pc.Port],
                                IsTagged = pc.Mode == Models.VlanPortConfiguration.PortMode.Tagged
                            }).ToArray(),
                        PortAccessExcludedPorts = new Port[0],
                        InterfaceAddresses = v.Interface?.Address != null
                            ? new[] {v.Interface.Address}
                            : new CidrAddress[0]
                    }).ToArray(),
                    Ports = device.Ports.Select(p => ports[p]).ToArray(),
                    PppoeSettings = new DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp.PppoeSettings[0],
                    ModemSettings = new DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp.ModemSettings[0]
                };
            }
        }

        /// <summary>
        /// The interface's services in the order the device lists them; "ipconfig" exists only
        /// before firmware 5.
        /// </summary>
        private static string[] EnabledServices(Models.DeviceInterface @interface, Version firmwareVersion)
        {
            // A VLAN without an interface has no services, so it gets an empty array rather than
            // null.
            if (@interface == null)
            {
                return new string[0];
            }

            var services = new List<string>();
            if (@interface.IsHttpEnabled) services.Add("http");
            if (@interface.IsHttpsEnabled) services.Add("https");
            // The order of the checks sets the order of the result. For an interface with HTTP, IP
            // config and SSH on, firmware for which Fullfills(Version5) is true gives http, ssh;
            // other firmware gives http, ipconfig, ssh.
            if (@interface.IsIpConfigEnabled && !firmwareVersion.Fullfills(Version.Version5)) services.Add("ipconfig");
            if (@interface.IsSnmpEnabled) services.Add("snmp");
            if (@interface.IsSshEnabled) services.Add("ssh");
            if (@interface.IsTelnetEnabled) services.Add("telnet");
            return services.ToArray();
        }
    }
}
