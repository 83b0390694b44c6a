/*
 * Discovers devices on the network and reads the ports of a known device. IcmpScan pings addresses
 * in parallel batches and records the ones that answer, together with their ARP-resolved MAC.
 * IpConfigScan reshapes the results of the injected ip-config service. GetPorts drives the SNMP
 * side: it filters the interface table down to physical ports, picks an
 * interface-index-to-port-number map and looks up LLDP port ids, falling back to interface MACs.
 * It then turns each mapped port into a Port with a type, a name and a physical layer taken from
 * the MAU table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Common.IpConfig;
using DorroZa.Common.Snmp;
using log4net;

namespace DorroZa.Services
{
    public class DeviceScanner : IDeviceScanner
    {
        private readonly IHighLevelSnmpClient m_highLevelSnmpClient;
        private readonly IPingClient m_pingClient;
        private readonly IArpClient m_arpClient;
        private readonly ILog m_log;
        private readonly IService m_ipConfigService;
        private readonly IVendor m_vendor;

        public DeviceScanner(
            IHighLevelSnmpClient highLevelSnmpClient,
            IPingClient pingClient,
            IArpClient arpClient,
            ILog log,
            IService ipConfigService,
            IVendor vendor
            )
        {
            // Every dependency is required; a null for any of them fails construction.
            if (highLevelSnmpClient == null) throw new ArgumentNullException("highLevelSnmpClient");
            if (pingClient == null) throw new ArgumentNullException("pingClient");
            if (arpClient == null) throw new ArgumentNullException("arpClient");
            if (log == null) throw new ArgumentNullException("log");
            if (ipConfigService == null) throw new ArgumentNullException("ipConfigService");
            if (vendor == null) throw new ArgumentNullException("vendor");

            m_highLevelSnmpClient = highLevelSnmpClient;
            m_pingClient = pingClient;
            m_arpClient = arpClient;
            m_log = log;
            m_ipConfigService = ipConfigService;
            m_vendor = vendor;
        }
        
        /// <summary>
        /// Blocks until every ping has finished and returns the responders in completion order, not
        /// input order. Addresses are started in batches of at most maxConcurrency tasks, and a new
        /// batch starts only after the whole previous batch has completed. Example: 150 addresses
        /// run as 64, then 64, then the last 22, which the wait after the loop collects.
        /// </summary>
        public IEnumerable<IcmpScannedDevice> IcmpScan(IEnumerable<IPAddress> addresses)
        {
            const int maxConcurrency = 64;

            var foundDevices = new List<IcmpScannedDevice>();
            var tasks = new List<Task>();

            foreach (var address in addresses)
            {
                if (tasks.Count == maxConcurrency)
                {
                    Task.WaitAll(tasks.ToArray());
                    tasks.Clear();
                }

                // Each task gets its own copy of the address to capture in its lambda.
                IPAddress addressToScan = address;
                // LongRunning asks the scheduler for a dedicated thread, since each task spends
                // most of its time blocked on the ping.
                tasks.Add(Task.Factory.StartNew(() =>
                {
                    DateTime start = DateTime.UtcNow;

                    m_log.DebugFormat("Sending ping request to {0}", addressToScan);
                    // The 2-second value is passed as the ping timeout; only a true result leads
                    // to the address being recorded.
                    bool pingReplyOk = m_pingClient.Ping(addressToScan, TimeSpan.FromSeconds(2.0D));

                    var duration = DateTime.UtcNow - start;
                    m_log.DebugFormat("Ping response for {0} in {1} ms", addressToScan, duration.TotalMilliseconds);
                    if (pingReplyOk)
                    {
                        AddToFoundList(addressToScan, foundDevices);
                    }
                }, TaskCreationOptions.LongRunning));
            }

            // Collects the final partial batch, which the in-loop check never reaches unless the
            // count is a multiple of 64; with no addresses there are no tasks and an empty list is
            // returned.
            if (tasks.Count > 0)
            {
                Task.WaitAll(tasks.ToArray());
            }


            return foundDevices;
        }
        
        /// <summary>
        /// Runs on the ping tasks' threads, so the ARP lookups happen concurrently and only the
        /// insert is locked, on the list itself. A null MAC still records the device with ArpMAC
        /// left null; only MACs that IsVrrp matches are dropped.
        /// </summary>
        private void AddToFoundList(IPAddress address, IList<IcmpScannedDevice> foundDevices)
        {
            MacAddress macAddress = m_arpClient.Resolve(address);

            if (macAddress != null && IsVrrp(macAddress))
                return;

            lock (foundDevices)
            {
                foundDevices.Add(new IcmpScannedDevice
                {
                    IP = address,
                    ArpMAC = macAddress
                });
            }
        }

        /// <summary>
        /// Compares the MAC's text form case-insensitively against a fixed colon-separated prefix,
        /// so the result depends on the format MacAddress.ToString produces.
        /// </summary>
        private bool IsVrrp(MacAddress macAddress)
        {
            return macAddress.ToString().StartsWith("00:00:5E:00:01", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ScanDevices is called with a 2-second timeout as soon as this method runs, but the
        /// projection is lazy: each identity is mapped only when the result is enumerated. The
        /// chassis id is built from the identity's physical address bytes.
        /// </summary>
        public IEnumerable<IpConfigScannedDevice> IpConfigScan(IPAddress networkAdapterAddress)
        {
            return m_ipConfigService.
                ScanDevices(networkAdapterAddress, TimeSpan.FromSeconds(2D)).
                Select(deviceIdentity => new IpConfigScannedDevice
                {
                    IP = deviceIdentity.IPAddress,
                    Netmask = deviceIdentity.Netmask,
                    LldpChassisId = LldpChassisId.MacAddress(new MacAddress(deviceIdentity.PhysicalAddress.GetAddressBytes())),
                    Firmware = deviceIdentity.FirmwareVersion,
                    Family = deviceIdentity.Family,
                });
        }

        /// <summary>
        /// Whitelist of interface type codes that count as physical ports; any code not listed
        /// gives false. MapIfType uses the same list without 6 to mark DSL ports.
        /// </summary>
        private bool IsPhysicalPortInterface(int type)
        {
            switch (type)
            {
                case 6:
                case 94:
                case 95:
                case 96:
                case 97:
                case 143:
                case 154:
                case 168:
                case 169:
                case 191:
                case 192:
                case 230:
                case 238:
                case 251:

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the whole interface table and keeps the rows with a known type that
        /// IsPhysicalPortInterface accepts, keyed by interface index. Because rows with a null Type
        /// are removed here, callers can cast Type directly.
        /// </summary>
        private IDictionary<int, IfTableRow> GetPhysicalIfTableRows(string snmpCommunity, IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            return m_highLevelSnmpClient.
                QueryTable<IfTableRow>(snmpCommunity, deviceReference.IpAddress, cancellationToken).
                Where(row => row.Type != null && IsPhysicalPortInterface(row.Type.Value)).
                Where(row =>
                {
                    // For models starting with RT-, only descriptions beginning with eth or wlan
                    // (in any case) are kept, and the firmware rule below is not applied; e.g.
                    // eth0 and WLAN1 stay, while lo is dropped.
                    if (deviceReference.Model != null)
                    {
                        if (deviceReference.Model.StartsWith("RT-"))
                        {
                            string descrLower = row.Descr.ToString().ToLower();

                            return descrLower.StartsWith("eth") || descrLower.StartsWith("wlan");
                        }
                    }

                    // With a known firmware version, descriptions starting with a or A are dropped
                    // unless the version passes the Fullfills check against 4.19.0; with no
                    // version, every row passes.
                    if (deviceReference.FirmwareVersion != null)
                    {
                        bool firmwareVersion419OrLater = deviceReference.FirmwareVersion.Fullfills(Common.Version.Parse("4.19.0"));

                        return firmwareVersion419OrLater ||
                            row.Descr.ToString().StartsWith("a", StringComparison.OrdinalIgnoreCase) == false;
                    }

                    return true;
                }).
                ToDictionary(
                    /*index*/   row => (int)row.Index,
                    /*element*/ row => row);
        }

        /// <summary>
        /// A null model gives false, and a model recognised by the vendor's device list gives true.
        /// Any other model needs a match with one of the prefix patterns, and that check is reached
        /// only when Family is not null.
        /// </summary>
        private bool IsTaldeVikDerivative(IDeviceReference deviceReference)
        {
            if (deviceReference.Model == null)
            {
                return false;
            }

            if (m_vendor.Devices.IsVendorDevice(deviceReference.Model))
            {
                return true;
            }

            if (deviceReference.Family == null)
            {
                return false;
            }

            return s_wmoDeviceModelPrefixes.Any(f => f.IsMatch(deviceReference.Model));
        }

        /// <summary>
        /// Anchored, case-insensitive patterns; each needs a hyphen after the prefix, e.g. l123-x
        /// matches the L-plus-three-digits pattern but L12-x does not.
        /// </summary>
        static readonly Regex[] s_wmoDeviceModelPrefixes = {
                new Regex(@"^RFI(R)?\-", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled),
                new Regex(@"^RFR\-", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled),
                new Regex(@"^FDV\-", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled),
                new Regex(@"^V(iper)?\-", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled),
                new Regex(@"^L[0-9]{3}\-", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled),
                new Regex(@"^DDW\-", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled)
            };

        /// <summary>
        /// An iterator: no SNMP query runs until the result is enumerated. Ports are yielded in
        /// portMap order, and only for interfaces that end up with a port id.
        /// </summary>
        public IEnumerable<Port> GetPorts(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            var ifTableRows = GetPhysicalIfTableRows(deviceReference.SnmpReadCommunity, deviceReference, cancellationToken);

            IDictionary<int, int> portMap;

            // Derivatives whose firmware fails the Fullfills check against Version5 get their port
            // numbering read from the device. Everything else uses each physical interface index
            // as its own port number, e.g. index 5 maps to port 5.
            if (IsTaldeVikDerivative(deviceReference) && deviceReference.FirmwareVersion != null &&
                !deviceReference.FirmwareVersion.Fullfills(Common.Version.Version5))
            {
                portMap = CommonSnmpQueries.GetInterfaceIndexToPortNumberMapping(
                    m_highLevelSnmpClient, deviceReference.SnmpReadCommunity, deviceReference.IpAddress,
                    cancellationToken);
            }
            else
            {
                portMap = ifTableRows.ToDictionary(row => row.Key, row => row.Key);
            }

            // LLDP numbers its local ports by port number, so portMap is needed to translate them
            // back to interface indexes.
            var portIdMap = GetIfIndexToLLDPPortIdMap(deviceReference.SnmpReadCommunity, deviceReference.IpAddress, portMap, cancellationToken);

            // MAU types keyed by interface index, used later by ParsePhysicalLayer; ToDictionary
            // throws if the table repeats an index.
            var ifMau = m_highLevelSnmpClient.QueryTable<IfMauTableRow>(
                    deviceReference.SnmpReadCommunity, deviceReference.IpAddress, cancellationToken).
                ToDictionary(r => r.IfIndex, r => r.Type);

            // In the fallback, only physical interfaces with an address of exactly 6 bytes get a
            // MAC-based port id; the others are skipped in the loop below.
            if (portIdMap.Count == 0)
            {
                // fallback, used when LLDP is not running
                portIdMap = ifTableRows.
                    Where(kvp => kvp.Value.PhysAddress.Length == 6).
                    ToDictionary(
                            /*index*/   kvp => kvp.Key,
                            /*element*/ kvp => LldpPortId.MacAddress(new MacAddress(kvp.Value.PhysAddress.ToArray())));
            }

            foreach (KeyValuePair<int, int> kvp in portMap)
            {
                LldpPortId portId = portIdMap.ContainsKey(kvp.Key) ? portIdMap[kvp.Key] : null;

                // An interface without a port id yields no Port.
                if (portId == null) continue;

                // A portMap read from the device can hold indexes that are not in the filtered
                // interface table; such ports default to Ethernet with no description. Type can be
                // cast here because null types were filtered out.
                var type = ifTableRows.ContainsKey(kvp.Key) ? MapIfType((int)ifTableRows[kvp.Key].Type) : PortType.Ethernet;
                var descr = ifTableRows.ContainsKey(kvp.Key) ? ifTableRows[kvp.Key].Descr : null;

                var interfaceIndex = kvp.Key;
                var port = kvp.Value;

                TypedSinglePortName name;
                // For vendor devices the firmware version has to be known, because the Fullfills
                // call needs it; until it is known, their ports are left out.
                if (m_vendor.Devices.IsVendorDevice(deviceReference.Model))
                {
                    if (deviceReference.FirmwareVersion == null) continue;

                    // Firmware passing the 5.0.0 check has its description parsed as-is. On older
                    // firmware, non-Ethernet ports get a DSL prefix first, and a null description
                    // concatenates as empty text.
                    name = deviceReference.FirmwareVersion.Fullfills(Common.Version.Parse("5.0.0"))
                        ? PortNameParser.ParseSingleTaldeVikPort(descr?.ToString(), PortType.Ethernet,
                            deviceReference.FirmwareVersion)
                        : PortNameParser.ParseSingleTaldeVikPort(
                            (type == PortType.Ethernet ? "" : "DSL ") + descr,
                            PortType.Ethernet,
                            deviceReference.FirmwareVersion);
                }
                else
                {
                    // Other devices use the description text, or the port number as text when
                    // there is no description.
                    name = new SingleGenericPortName(type, descr?.ToString() ?? port.ToString());
                }

                // DSL ports are reported as DSL cable without consulting the MAU table; all other
                // ports take their layer from ParsePhysicalLayer.
                yield return new Port
                {
                    PortId = portId,
                    PortType = type,
                    PortName = name,
                    PortNumber = port,
                    ChassisId = deviceReference.ChassisId,
                    InterfaceIndex = interfaceIndex,
                    PhysicalLayer =
                        (type == PortType.Dsl) ? PhysicalLayer.DslCable : ParsePhysicalLayer(ifMau, (uint)interfaceIndex)
                };
            }
        }

        /// <summary>
        /// Classifies a port by the last sub-identifier of its MAU type OID: the listed values map
        /// to copper or fiber. Any other value, or an interface with no MAU entry, gives Unknown.
        /// Example: an OID ending in 16 returns EthernetCopper.
        /// </summary>
        private PhysicalLayer ParsePhysicalLayer(Dictionary<uint, SnmpSharpNet.Oid> ifMau, uint interfaceIndex)
        {
            SnmpSharpNet.Oid type;

            if (!ifMau.TryGetValue(interfaceIndex, out type))
                return PhysicalLayer.Unknown;

            switch (type[type.Length - 1])
            {
                case 2:
                case 4:
                case 5:
                case 9:
                case 10:
                case 11:
                case 14:
                case 15:
                case 16:
                case 19:
                case 20:
                case 27:
                case 28:
                case 29:
                case 30:
                case 41:
                case 42:
                case 43:
                case 54:
                case 70:
                case 71:
                case 75:
                    return PhysicalLayer.EthernetCopper;

                case 6:
                case 7:
                case 8:
                case 12:
                case 13:
                case 17:
                case 18:
                case 23:
                case 24:
                case 25:
                case 26:
                case 32:
                case 34:
                case 35:
                case 36:
                case 38:
                case 39:
                case 40:
                case 44:
                case 45:
                case 46:
                case 47:
                case 48:
                case 49:
                case 50:
                case 51:
                case 52:
                case 53:
                case 55:
                case 59:
                case 60:
                case 61:
                case 62:
                case 63:
                case 64:
                case 65:
                case 66:
                case 67:
                case 68:
                case 69:
                case 72:
                case 73:
                case 74:
                case 76:
                case 77:
                case 78:
                    return PhysicalLayer.EthernetFiber;
                            
            }
            return PhysicalLayer.Unknown;
        }

        /// <summary>
        /// Works by reverse lookup: for each LLDP local port row, it finds the portMap entry whose
        /// port number equals the row's Num and uses that entry's interface index as the key. The
        /// id itself is built from the row's subtype and id value.
        /// </summary>
        private IDictionary<int, LldpPortId> GetIfIndexToLLDPPortIdMap(string snmpCommunity, IPAddress deviceIp, IDictionary<int, int> portNumberMap, CancellationToken cancellationToken)
        {
            var result = new Dictionary<int, LldpPortId>();

            foreach (LldpLocPortTableRow row in m_highLevelSnmpClient.QueryTable<LldpLocPortTableRow>(snmpCommunity, deviceIp, cancellationToken))
            {
                var ifIndex = portNumberMap.FirstOrDefault(n => n.Value == (int)row.Num).Key;

                result.Add(ifIndex, LldpPortIdUtils.CreateLldpPortId(row.IdSubType.Value, row.Id));
            }

            return result;
        }

        /// <summary>
        /// Codes in this list are DSL; anything else, including 6, which IsPhysicalPortInterface
        /// accepts, is Ethernet.
        /// </summary>
        private PortType MapIfType(int type)
        {
            switch (type)
            {
                case 94:
                case 95:
                case 96:
                case 97:
                case 143:
                case 154:
                case 168:
                case 169:
                case 191:
                case 192:
                case 230:
                case 238:
                case 251:
                    return PortType.Dsl;
            }

            return PortType.Ethernet;
        }
    }
}
