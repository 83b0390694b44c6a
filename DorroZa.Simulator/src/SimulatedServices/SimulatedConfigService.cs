/*
 * Serves and restores the running configuration of simulated devices, finding a device by any
 * interface whose IP address equals the requested one. Reading runs Generate under a read
 * transaction of the simulator and returns UTF-8 bytes. Writing decodes UTF-8 and runs Apply under
 * a write transaction, so the device model changes in one step. Generate and Apply must stay in
 * step: every line Generate writes has a matching branch in Apply, and interface lines come before
 * the vlan lines that name them because Apply resolves names as it reads. The async methods
 * complete synchronously.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.CPU;
using DorroZa.Simulator.Models;
using Port = DorroZa.Simulator.Models.Port;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Running configuration of every simulated device flavour: a backup is text written from the
    /// device model, one setting per line, and a restore reads such text back into the model.
    /// Lines starting with '#' are comments, so stamps added to a backup are ignored on restore.
    /// A restore replaces the settings the text covers; a text with an unknown line, port or
    /// interface changes nothing and throws InvalidDataException.
    /// </summary>
    public class SimulatedConfigService
        : DorroZa.Services.Talrono.IConfigService, ITaldeVik4XConfigService, ITaldeVik5XConfigService
    {
        /// <summary>
        /// Supplies the topology and the read and write transactions that every call runs in.
        /// </summary>
        private readonly ISimulatorApplication m_simulatorApplication;
        /// <summary>
        /// Decides whether a device model gets the vendor header line.
        /// </summary>
        private readonly VendorBranding.IVendor m_vendor;

        public SimulatedConfigService(ISimulatorApplication simulatorApplication, VendorBranding.IVendor vendor)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }
            m_simulatorApplication = simulatorApplication;
            m_vendor = vendor;
        }

        public Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                var device = FindDevice(deviceReference);
                // The text is built inside the transaction, so the returned bytes are a snapshot
                // even though the task is handed back after the transaction ends.
                return Task.FromResult(Encoding.UTF8.GetBytes(Generate(device)));
            }
        }

        public Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device = FindDevice(deviceReference);
                // The device lookup and the restore share one write transaction; an
                // InvalidDataException from Apply leaves through the using block with the device
                // unchanged.
                Apply(device, Encoding.UTF8.GetString(configurationFileContents));
            }
            return Task.CompletedTask;
        }

        private Device FindDevice(IDeviceReference deviceReference)
        {
            // Equals(object, object) copes with a null IpAddress on either side, and if several
            // devices share an address the first one wins.
            var device = m_simulatorApplication.Topology.Devices.FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));
            if (device == null) { throw new IOException(string.Format("No device with IP address {0} found.", deviceReference.IpAddress)); }
            return device;
        }

        #region Generation

        private string Generate(Device device)
        {
            var text = new StringBuilder();
            // TaldeVik configurations start with the header ConfigurationBackupParser (DorroZa.Common) reads the firmware from.
            if (m_vendor.Devices.IsVendorDevice(device.Model))
            {
                text.AppendLine($"# \\\\/ Velnotix TaldeVik v{device.FirmwareVersion}, {device.Model}");
            }
            // Starts with '#', so Apply skips it, just like the header line above.
            text.AppendLine($"# Running configuration of {device.Model} {device.Id}, firmware {device.FirmwareVersion}");
            text.AppendLine($"system hostname {device.Hostname}");
            text.AppendLine($"system location {device.Location}");
            if (device.DefaultGateway != null)
            {
                text.AppendLine($"system default-gateway {device.DefaultGateway}");
            }
            // Apply reads text-valued settings like this one as the rest of the line, so values
            // with spaces survive a round trip.
            text.AppendLine($"username admin password {device.AdminPassword}");

            // Written before the vlans because Apply must already know each interface name when a
            // vlan line names it.
            foreach (var @interface in device.Interfaces)
            {
                text.AppendLine($"interface {@interface.Name} address {@interface.Address}");
            }

            foreach (var vlan in device.Vlans)
            {
                var line = new StringBuilder($"vlan {vlan.Vid}");
                if (vlan.Interface != null) { line.Append($" interface {vlan.Interface.Name}"); }
                AppendPorts(line, "untagged", vlan, VlanPortConfiguration.PortMode.Untagged);
                AppendPorts(line, "tagged", vlan, VlanPortConfiguration.PortMode.Tagged);
                // Priority is written as its number because ParseVlan reads it with int.Parse, and
                // the bool prints as True or False, which bool.Parse accepts. Example line: vlan
                // 10 interface vlan10 untagged 1,2 tagged 5 priority 0 igmp-snooping False.
                line.Append($" priority {(int)vlan.Priority} igmp-snooping {vlan.IgmpSnoopingEnabled}");
                text.AppendLine(line.ToString());
            }

            foreach (var port in device.Ports)
            {
                // Example: port 3 speed auto rstp-admin-edge True; the admin-edge part appears
                // only for ports that have RSTP settings.
                var line = $"port {port.Id} speed {port.Speed}";
                if (port.Rstp != null) { line += $" rstp-admin-edge {port.Rstp.AdminEdge}"; }
                text.AppendLine(line);
            }

            if (device.Snmp != null)
            {
                // A null or empty community is written as the keyword followed by a space and
                // reads back as an empty string.
                text.AppendLine($"snmp read-community {device.Snmp.ReadOnlyCommunity}");
                text.AppendLine($"snmp read-write-community {device.Snmp.ReadWriteCommunity}");
                text.AppendLine($"snmp trap-community {device.Snmp.TrapCommunity}");
                // Trap hosts are numbered 1 to 3 by slot, and empty slots are left out, so a
                // restore leaves them null.
                var trapHosts = new[] { device.Snmp.TrapHost1, device.Snmp.TrapHost2, device.Snmp.TrapHost3 };
                for (int i = 0; i < trapHosts.Length; i++)
                {
                    if (trapHosts[i] != null) { text.AppendLine($"snmp trap-host{i + 1} {trapHosts[i]}"); }
                }
            }

            if (device.Frnt != null)
            {
                var line = new StringBuilder($"frnt mode {device.Frnt.Mode}");
                if (device.Frnt.PortM != null) { line.Append($" port-m {device.Frnt.PortM.Id}"); }
                if (device.Frnt.PortN != null) { line.Append($" port-n {device.Frnt.PortN.Id}"); }
                if (device.Frnt.RiCoUplinks.Any())
                {
                    // Example: uplinks 3:1,4:2 means port 3 with priority 1 and port 4 with
                    // priority 2, matching the split in ParseFrnt.
                    line.Append(" uplinks " + string.Join(",", device.Frnt.RiCoUplinks.Select(u => $"{u.Port.Id}:{u.Priority}")));
                }
                text.AppendLine(line.ToString());
            }

            if (device.Rstp != null)
            {
                text.AppendLine($"rstp bridge-priority {device.Rstp.BridgePriority}");
            }

            var cpuLimit = $"cpu-limit mode {device.CpuLimit.Mode}";
            // Speed and unit are written only in Manual mode, the only mode in which Apply reads
            // them.
            if (device.CpuLimit.Mode == CpuLimitMode.Manual)
            {
                cpuLimit += $" speed {device.CpuLimit.Speed} unit {device.CpuLimit.Unit}";
            }
            text.AppendLine(cpuLimit);

            return text.ToString();
        }

        private static void AppendPorts(StringBuilder line, string keyword, Vlan vlan, VlanPortConfiguration.PortMode mode)
        {
            // Port ids are joined with commas and no spaces so that the list stays a single word
            // for Pairs.
            var ports = vlan.PortConfigurations.Where(pc => pc.Mode == mode).Select(pc => pc.Port.Id).ToArray();
            if (ports.Any())
            {
                line.Append($" {keyword} {string.Join(",", ports)}");
            }
        }

        #endregion

        #region Restore

        /// <summary>
        /// Everything is read into new objects first and put on the device only at the end, so a
        /// faulty text leaves the device as it was.
        /// </summary>
        private static void Apply(Device device, string configuration)
        {
            // Hostname, location and password start from the device's values, so a text without
            // their lines keeps them. Gateway, SNMP, FRNT, RSTP, VLANs, port settings and CPU
            // limit start empty or at their defaults, so their missing lines clear them.
            string hostname = device.Hostname, location = device.Location, password = device.AdminPassword;
            IPAddress gateway = null;
            // Case-insensitive, matching the name lookup in ParseVlan; a repeated interface name
            // makes Add throw.
            var interfaces = new Dictionary<string, CidrAddress>(StringComparer.OrdinalIgnoreCase);
            var vlans = new List<Vlan>();
            // Only interfaces that some vlan line names get an address here, so an interface line
            // that no vlan refers to changes nothing.
            var addresses = new Dictionary<DeviceInterface, CidrAddress>();
            var speeds = new Dictionary<Port, string>();
            var rstpPorts = new Dictionary<Port, RstpPortConfiguration>();
            Models.Snmp snmp = null;
            Models.Frnt frnt = null;
            Models.Rstp rstp = null;
            var cpuLimit = new CpuLimit();

            // Splitting on '\n' and trimming '\r' accepts both LF and CRLF text; other trailing
            // spaces are kept, which empty text values depend on.
            var lines = configuration.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            for (int n = 0; n < lines.Length; n++)
            {
                var line = lines[n];
                // Blank lines are skipped, and so is every line whose first non-space character is
                // '#'.
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                try
                {
                    string rest;
                    // Keywords match only as whole words, so snmp read-community does not take a
                    // snmp read-write-community line; the rest of the line, spaces included,
                    // becomes the value.
                    if (TryValue(line, "system hostname", out rest)) { hostname = rest; }
                    else if (TryValue(line, "system location", out rest)) { location = rest; }
                    else if (TryValue(line, "system default-gateway", out rest)) { gateway = IPAddress.Parse(rest); }
                    else if (TryValue(line, "username admin password", out rest)) { password = rest; }
                    else if (TryValue(line, "snmp read-community", out rest)) { (snmp = snmp ?? new Models.Snmp()).ReadOnlyCommunity = rest; }
                    else if (TryValue(line, "snmp read-write-community", out rest)) { (snmp = snmp ?? new Models.Snmp()).ReadWriteCommunity = rest; }
                    else if (TryValue(line, "snmp trap-community", out rest)) { (snmp = snmp ?? new Models.Snmp()).TrapCommunity = rest; }
                    else if (TryValue(line, "snmp trap-host1", out rest)) { (snmp = snmp ?? new Models.Snmp()).TrapHost1 = IPAddress.Parse(rest); }
                    else if (TryValue(line, "snmp trap-host2", out rest)) { (snmp = snmp ?? new Models.Snmp()).TrapHost2 = IPAddress.Parse(rest); }
                    else if (TryValue(line, "snmp trap-host3", out rest)) { (snmp = snmp ?? new Models.Snmp()).TrapHost3 = IPAddress.Parse(rest); }
                    else
                    {
                        // A line that no text keyword matched is split into words; interface, vlan
                        // and port carry an id as their second word, so their key-value pairs
                        // start at the third.
                        var tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        var settings = Pairs(tokens, tokens[0] == "interface" || tokens[0] == "vlan" || tokens[0] == "port" ? 2 : 1);
                        switch (tokens[0])
                        {
                            case "interface":
                                interfaces.Add(tokens[1], new CidrAddress(settings["address"]));
                                break;
                            case "vlan":
                                vlans.Add(ParseVlan(device, tokens[1], settings, interfaces, addresses));
                                break;
                            case "port":
                                var port = FindPort(device, tokens[1]);
                                // A port named twice keeps the speed from its last line.
                                speeds[port] = settings["speed"];
                                if (settings.TryGetValue("rstp-admin-edge", out var adminEdge))
                                {
                                    rstpPorts[port] = new RstpPortConfiguration { AdminEdge = bool.Parse(adminEdge) };
                                }
                                break;
                            case "frnt":
                                frnt = ParseFrnt(device, settings);
                                break;
                            case "rstp":
                                rstp = new Models.Rstp { BridgePriority = int.Parse(settings["bridge-priority"], CultureInfo.InvariantCulture) };
                                break;
                            case "cpu-limit":
                                // The mode must be one of the enum names Generate writes, matched
                                // with case.
                                cpuLimit.Mode = (CpuLimitMode)Enum.Parse(typeof(CpuLimitMode), settings["mode"]);
                                if (cpuLimit.Mode == CpuLimitMode.Manual)
                                {
                                    cpuLimit.Speed = uint.Parse(settings["speed"], CultureInfo.InvariantCulture);
                                    cpuLimit.Unit = (CpuSpeedLimitUnit)Enum.Parse(typeof(CpuSpeedLimitUnit), settings["unit"]);
                                }
                                break;
                            default:
                                // Every exception raised for this line, this one included, is
                                // rethrown below with the line number.
                                throw new FormatException("unknown setting");
                        }
                    }
                }
                catch (Exception e)
                {
                    // n counts from zero, so n + 1 is the line number a reader sees in the text.
                    throw new InvalidDataException($"Configuration line {n + 1} cannot be applied ({e.Message}): {line}", e);
                }
            }

            device.Hostname = hostname;
            device.Location = location;
            device.AdminPassword = password;
            device.DefaultGateway = gateway;
            // The vlan list is replaced, not merged.
            device.Vlans.Clear();
            foreach (var vlan in vlans)
            {
                device.Vlans.Add(vlan);
            }
            foreach (var address in addresses)
            {
                address.Key.Address = address.Value;
            }
            foreach (var port in device.Ports)
            {
                // Ports without a port line go back to auto speed and lose their RSTP port
                // settings.
                port.Speed = speeds.TryGetValue(port, out var speed) ? speed : "auto";
                port.Rstp = rstpPorts.TryGetValue(port, out var portRstp) ? portRstp : null;
            }
            device.Snmp = snmp;
            device.Frnt = frnt;
            // When some port has RSTP settings but the text has no rstp line, the device still
            // gets a default Rstp object.
            device.Rstp = rstp ?? (rstpPorts.Any() ? new Models.Rstp() : null);
            device.CpuLimit = cpuLimit;
        }

        /// <summary>
        /// Text settings take the rest of the line, so they may hold spaces or be empty.
        /// </summary>
        private static bool TryValue(string line, string keyword, out string rest)
        {
            rest = null;
            if (line == keyword || line.StartsWith(keyword + " "))
            {
                // Example: with keyword system location, the line "system location" gives "" and
                // "system location Hall B" gives "Hall B".
                rest = line.Length > keyword.Length ? line.Substring(keyword.Length + 1) : "";
                return true;
            }
            return false;
        }

        /// <summary>
        /// "vlan 1 interface vlan1 untagged 1,2" gives interface=vlan1, untagged=1,2: the words
        /// after the section (and its id, where it has one) go in key-value pairs.
        /// </summary>
        private static IDictionary<string, string> Pairs(string[] tokens, int first)
        {
            var pairs = new Dictionary<string, string>();
            // An odd number of words makes tokens[i + 1] throw, and a key given twice makes Add
            // throw; both end up as InvalidDataException for the line.
            for (int i = first; i < tokens.Length; i += 2)
            {
                pairs.Add(tokens[i], tokens[i + 1]);
            }
            return pairs;
        }

        private static Port FindPort(Device device, string id)
        {
            // A non-numeric id throws FormatException, and two ports with the same id make
            // SingleOrDefault throw.
            var port = device.Ports.SingleOrDefault(p => p.Id == int.Parse(id, CultureInfo.InvariantCulture));
            if (port == null) { throw new ArgumentException($"no port {id}"); }
            return port;
        }

        private static Vlan ParseVlan(Device device, string vid, IDictionary<string, string> settings, IDictionary<string, CidrAddress> interfaces, IDictionary<DeviceInterface, CidrAddress> addresses)
        {
            DeviceInterface @interface = null;
            if (settings.TryGetValue("interface", out var name))
            {
                if (!interfaces.TryGetValue(name, out var address)) { throw new ArgumentException($"no interface {name}"); }
                // An interface that already exists keeps its protocol settings; only its address
                // comes from the text.
                @interface = device.Interfaces.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? new DeviceInterface(name, address) { Device = device };
                addresses[@interface] = address;
            }

            // Untagged ports come before tagged ones, each group in the order the text lists them.
            var portConfigurations = PortIds(device, settings, "untagged").Select(p => new VlanPortConfiguration(p, VlanPortConfiguration.PortMode.Untagged))
                .Concat(PortIds(device, settings, "tagged").Select(p => new VlanPortConfiguration(p, VlanPortConfiguration.PortMode.Tagged)))
                .ToList();

            // vid must parse as an unsigned number; priority and igmp-snooping are optional and
            // keep Vlan's defaults when absent.
            var vlan = new Vlan(uint.Parse(vid, CultureInfo.InvariantCulture), @interface, portConfigurations);
            if (settings.TryGetValue("priority", out var priority)) { vlan.Priority = (VlanPriority)int.Parse(priority, CultureInfo.InvariantCulture); }
            if (settings.TryGetValue("igmp-snooping", out var igmp)) { vlan.IgmpSnoopingEnabled = bool.Parse(igmp); }
            return vlan;
        }

        private static IEnumerable<Port> PortIds(Device device, IDictionary<string, string> settings, string keyword)
        {
            // ToList resolves every port at once, so an unknown port id throws while its vlan line
            // is being read.
            return settings.TryGetValue(keyword, out var ids)
                ? ids.Split(',').Select(id => FindPort(device, id)).ToList()
                : new List<Port>();
        }

        private static Models.Frnt ParseFrnt(Device device, IDictionary<string, string> settings)
        {
            // mode is required, so a frnt line without it throws KeyNotFoundException, while
            // port-m and port-n may be left out.
            var frnt = new Models.Frnt(
                (FrntMode)Enum.Parse(typeof(FrntMode), settings["mode"]),
                settings.TryGetValue("port-m", out var m) ? FindPort(device, m) : null,
                settings.TryGetValue("port-n", out var n) ? FindPort(device, n) : null);
            if (settings.TryGetValue("uplinks", out var uplinks))
            {
                // Each uplink must be written as port:priority; an uplink without a colon makes
                // u[1] throw.
                frnt.RiCoUplinks = uplinks.Split(',')
                    .Select(u => u.Split(':'))
                    .Select(u => new RiCoUplink(FindPort(device, u[0]), int.Parse(u[1], CultureInfo.InvariantCulture)))
                    .ToList();
            }
            return frnt;
        }

        #endregion
    }
}
