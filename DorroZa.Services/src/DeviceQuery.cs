/*
 * Reads status and statistics from network devices over SNMP, and reads or writes IP settings
 * through an IP-configuration service. For SNMP, GetBasicUnitData issues one multi-OID get whose
 * answers are read by position, then picks one of three builders depending on which
 * vendor-specific answers came back. The generic builder also reads the physical-entity table and
 * walks a VLAN subtree. GetCommunicationDetails and GetCommunicationSummary build a shared list of
 * per-port accumulators and let several table readers fill it in turn. Each reader finds its port
 * through an interface-index-to-port-number map, and the filled accumulators are then projected
 * onto the public result types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using DorroZa.Common;
using DorroZa.Common.IpConfig;
using DorroZa.Common.Snmp;
using VendorBranding;

using SnmpSharpNet;

using System.Text.RegularExpressions;

namespace DorroZa.Services
{
    /// <summary>
    /// Holds no mutable state of its own beyond the four injected collaborators. Every public query
    /// therefore takes its community string and target address as arguments and builds fresh result
    /// objects on each call.
    /// </summary>
    public class DeviceQuery : IDeviceQuery
    {
        /// <summary>
        /// Serves GetDetails and ConfigSet, the only members that use the IP-configuration service
        /// rather than SNMP.
        /// </summary>
        private readonly IService m_ipConfigService;
        /// <summary>
        /// Supplies the local interface address that both IP-configuration calls pass as their
        /// first argument, so they go out on whichever interface is selected at call time.
        /// </summary>
        private readonly ILocalInterfaceSelection m_localInterfaceSelection;
        /// <summary>
        /// Used only to turn a model string into a family name, in the index-21 builder and in the
        /// generic builder.
        /// </summary>
        private readonly IVendor m_vendor;
        /// <summary>
        /// Carries every SNMP operation in this class: the multi-value get, single gets, table
        /// reads and the subtree walk.
        /// </summary>
        private readonly IHighLevelSnmpClient m_highLevelSnmpClient;

        /// <summary>
        /// All four dependencies are required. The checks run in parameter order, so when several
        /// are null the exception names the first one, for example "vendor".
        /// </summary>
        public DeviceQuery(IVendor vendor, IHighLevelSnmpClient highLevelSnmpClient, IService ipConfigService, ILocalInterfaceSelection localInterfaceSelection)
        {
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (highLevelSnmpClient == null) throw new ArgumentNullException("highLevelSnmpClient");
            if (ipConfigService == null) throw new ArgumentNullException("ipConfigService");
            if (localInterfaceSelection == null) throw new ArgumentNullException("localInterfaceSelection");
            m_vendor = vendor;
            m_highLevelSnmpClient = highLevelSnmpClient;
            m_ipConfigService = ipConfigService;
            m_localInterfaceSelection = localInterfaceSelection;
        }

        /// <summary>
        /// Asks the IP-configuration service for the device matching this address and MAC, with a
        /// fixed two-second timeout. It then copies only gateway, location and hostname into the
        /// result.
        /// </summary>
        public IpConfigDetails GetDetails(IPAddress ip, MacAddress mac)
        {
            Common.IpConfig.DeviceDetails deviceDetails = m_ipConfigService.GetDeviceDetails(
                                m_localInterfaceSelection.CurrentInterfaceAddress,
                                ip,
                                mac,
                                TimeSpan.FromSeconds(2)
                                );
            // The service's null, for example when nothing answers within the timeout, is passed
            // through as null rather than as an empty details object.
            if (deviceDetails == null)
                return null;
            return new IpConfigDetails
                        {
                            DefaultGateway = deviceDetails.GatewayIpAddress,
                            Location = deviceDetails.Location,
                            Hostname = deviceDetails.Hostname,
                        };
        }

        /// <summary>
        /// Writes address, netmask, hostname, location and gateway in one verified call. The method
        /// returns nothing, so any failure can only surface as an exception from the service.
        /// </summary>
        public void ConfigSet(IPAddress ip, MacAddress mac,
            IPAddress newIp, IPAddress newNetmask,
            string hostname, string location,
            IPAddress defaultGateway)
        {
            // The service takes location before hostname, the reverse of this method's parameter
            // order. Null hostname or location is sent as an empty string. The last two arguments
            // are a two-second timeout and the value 2.
            m_ipConfigService.SetAllVerified(m_localInterfaceSelection.CurrentInterfaceAddress,
                                      ip, mac,
                                      newIp, newNetmask,
                                      location ?? "", hostname ?? "",
                                      defaultGateway,
                                      TimeSpan.FromSeconds(2), 2);
        }

        #region Queries

        private Oid MakeIpAdEntNetmaskForIpOid(IPAddress peer)
        {
            return new Oid(
                        new Oid("1.3.6.1.2.1.4.20.1.3").Concat(peer.GetAddressBytes().Select(b => (uint) b)).ToArray()
                        );
        }

        /// <summary>
        /// Fetches 39 values in one request and chooses a builder from them. An OctetString at
        /// index 16 selects the first vendor builder. Otherwise an OctetString at index 21 selects
        /// the second. When neither applies, the method adds the chassis row of the physical-entity
        /// table and the VLAN IDs found by a subtree walk. Only the generic path makes further
        /// requests.
        /// </summary>
        public DeviceDetails GetBasicUnitData(IPAddress peer, string readCommunity, System.Threading.CancellationToken cancellationToken)
        {
            // The builders read this array by position, so the index comments on each OID must
            // stay in step with the order here. Inserting an OID in the middle shifts every later
            // index that those methods use, so new OIDs belong at the end.
            var variableBindings = m_highLevelSnmpClient.QueryMultipleValues(readCommunity, peer, new[]
                                {
                                    MakeIpAdEntNetmaskForIpOid(peer),           // 0
                                    new Oid("1.3.6.1.2.1.1.3.0"),                // 1, sysUpTime
                                    new Oid("1.3.6.1.2.1.1.5.0"),                // 2
                                    new Oid("1.3.6.1.2.1.1.6.0"),                // 3
                                    new Oid("1.0.8802.1.1.2.1.3.1.0"),           // 4
                                    new Oid("1.0.8802.1.1.2.1.3.2.0"),           // 5
                                    new Oid("1.3.6.1.4.1.16177.2.1.4.1.2.1.0"),  // 6
                                    new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.2.1"),  // 7
                                    new Oid("1.3.6.1.4.1.16177.2.1.5.3.1.0"),    // 8
                                    new Oid("1.3.6.1.4.1.16177.2.1.5.3.2.1.0"),  // 9
                                    new Oid("1.3.6.1.4.1.16177.2.1.5.3.2.2.0"),  // 10
                                    new Oid("1.3.6.1.4.1.16177.2.1.5.3.2.3.0"),  // 11
                                    new Oid("1.3.6.1.2.1.99.1.1.1.4.1000"),      // 12
                                    new Oid("1.3.6.1.2.1.99.1.1.1.4.1001"),      // 13
                                    new Oid("1.3.6.1.2.1.99.1.1.1.4.1002"),      // 14
                                    new Oid("1.3.6.1.4.1.16177.2.1.5.2.1.0"),    // 15
                                    // Fenbeza Specific OIDs
                                    new Oid("1.3.6.1.4.1.16177.1.400.1.5.1.1.0"),    // 16: Device Model
                                    new Oid("1.3.6.1.4.1.16177.1.400.1.5.1.2.0"),    // 17: Serial Number
                                    new Oid("1.3.6.1.4.1.16177.1.400.1.6.2.2.0"),    // 18: Firmware Version
                                    new Oid("1.3.6.1.4.1.16177.1.400.1.1.4.1.1.0"),  // 19
                                    new Oid("1.3.6.1.4.1.16177.1.400.1.1.1.1.0"),    // 20 sysname
                                    // Cybertek Specific OIDs
                                    new Oid("1.3.6.1.4.1.16177.1.200.1.1.0"),    // 21
                                    new Oid("1.3.6.1.4.1.16177.1.200.1.2.0"),    // 22
                                    new Oid("1.3.6.1.4.1.16177.1.200.1.3.0"),    // 23
                                    new Oid("1.3.6.1.4.1.16177.1.200.2.1.0"),    // 24
                                    new Oid("1.3.6.1.4.1.16177.1.200.2.2.0"),    // 25
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.1.0"),    // 26
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.2.0"),    // 27
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.3.0"),    // 28
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.4.0"),    // 29
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.5.0"),    // 30
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.6.0"),    // 31
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.15.1.0"), // 32
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.15.2.0"), // 33
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.15.3.0"), // 34
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.16.1.0"), // 35
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.16.2.0"), // 36
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.16.3.0"), // 37
                                    new Oid("1.3.6.1.4.1.16177.1.200.3.16.4.0")  // 38
                                }
                );
            // Check to see if the result is of type OctetString,
            // if it is then it's a Fenbeza device
            if (variableBindings[16].Value is OctetString)
            {
                // We don't need to do more queries to get additional information
                return MakeFenbezaDetailsFromSnmpResponse(variableBindings);
            }
            // Check to see if the result is for the Cybertek ENML6503R
            // if it is then it's the Cybertek ENML6503R
            if (variableBindings[21].Value is OctetString)
            {
                // The first check wins. A device answering both index 16 and index 21 with
                // OctetStrings is built by the index-16 builder.
                return MakeCybertekDetailsFromSnmpResponse(variableBindings);
            }

            // Keeps only the first row whose Class is present and equals 3. When no row matches,
            // physicalEntry is null, and the generic builder then falls back on the multi-get
            // values or empty strings.
            var physicalEntry = m_highLevelSnmpClient.QueryTable<EntPhysicalTableRow>(
                readCommunity,
                peer,
                cancellationToken).FirstOrDefault(
                    row => row.Class != null && row.Class.Value == 3 // chassis SNMP Integer value is 3
                );
            // The builder runs before the walk, and the walk appends its VLAN IDs to the VlanIds
            // list of the details object the builder created.
            var details = MakeDetailsFromSnmpResponse(variableBindings, physicalEntry);


            // Each key under this subtree ends with the VLAN ID as its last arc. Only the keys are
            // used, and the values are ignored.
            foreach (var entry in m_highLevelSnmpClient.WalkTree(readCommunity, peer,
                                                                 new Oid("1.3.6.1.2.1.17.7.1.4.3.1.1"),
                                                                 cancellationToken))
            {
                // Splits the key's dotted string form. For example, a key ending in ".1.1.10"
                // gives a last element of "10".
                var oids = entry.Key.ToString().Split(new[] { '.' });

                if (oids.Any())
                {
                    // The last arc is parsed as a decimal integer, so with the example above the
                    // ID added is 10.
                    int vlanId = int.Parse(oids.Last());
                    details.VlanIds.Add(vlanId);
                }
            }

            // On the generic path the result combines the multi-get values, the chassis row and
            // every VLAN ID from the walk, in walk order.
            return details;
        }

        /// <summary>
        /// Builds details for devices that answered index 16, reading model, serial, firmware,
        /// hostname (index 20) and gateway (index 19) from the vendor-specific positions. Netmask,
        /// uptime and location come from the shared positions 0, 1 and 3. Family is fixed to "RT".
        /// </summary>
        private DeviceDetails MakeFenbezaDetailsFromSnmpResponse(Vb[] singleVariableBindings)
        {
            // Unwraps each binding to its value once, so every field below indexes the same value
            // array.
            var values = singleVariableBindings.Select(vb => vb.Value).ToArray();
            var details = new DeviceDetails
            {
                Netmask = MakeIPAddressValue(values[0]),
                SystemUptime = MakeTimeTicksValue(values[1]),
                Hostname = MakeStringValue(values[20]),
                Location = MakeStringValue(values[3]),
                Family = "RT",
                Model = MakeStringValue(values[16]).Replace("VELNOTIX ", ""),
                SerialNumber = MakeStringValue(values[17]),
                FirmwareVersion = Common.Version.Parse(MakeStringValue(values[18])),
                DefaultGateway = values[19] == null || values[19].ToString() == "0.0.0.0"
                            ? null
                            : MakeIPAddressValue(values[19]),
                // the following values are not present for Fenbeza devices
                LldpChassisId = null
            };

            return details;
        }

        /// <summary>
        /// Converts an SNMP value to text. Missing values (null, NoSuchInstance or NoSuchObject)
        /// become an empty string, never null, so callers can chain string calls such as Replace
        /// without a null check.
        /// </summary>
        private string MakeStringValue(AsnType value)
        {
            if (value == null || value is NoSuchInstance || value is NoSuchObject)
                return "";
            // Only OctetStrings flagged as hex get special handling. Their raw bytes are decoded
            // as UTF-8 instead of shown as the library's hex rendering.
            if (value is OctetString)
            {
                var text = (OctetString) value;
                if (text.IsHex)
                {
                    var bytes = text.ToArray();
                    return Encoding.UTF8.GetString(bytes);
                }
            }
            // All other types, including non-hex OctetStrings and integers, use the library's own
            // ToString form.
            return value.ToString();
        }

        /// <summary>
        /// Turns an SNMP value into an IPAddress by parsing its text form. Missing values return
        /// null.
        /// </summary>
        private IPAddress MakeIPAddressValue(AsnType value)
        {
            if (value == null || value is NoSuchInstance || value is NoSuchObject)
                return null;

            IPAddress ip;
            // Any text that does not parse as an address, such as an integer or an empty string,
            // gives null rather than an exception.
            if (!IPAddress.TryParse(value.ToString(), out ip))
            {
                return null;
            }
            return ip;
        }

        /// <summary>
        /// Returns uptime ticks, or 0 when the value is missing. Any value present is expected to
        /// be a TimeTicks.
        /// </summary>
        private long MakeTimeTicksValue(AsnType value)
        {
            if (value == null || value is NoSuchInstance || value is NoSuchObject)
                return 0;
            // The direct cast assumes the device answered with the TimeTicks type at this
            // position.
            return ((TimeTicks)value).Value;
        }

        /// <summary>
        /// Reads Integer32 or UInteger32 as an int. Missing values and any other type both give 0,
        /// so a caller cannot tell a reported zero from an absent value.
        /// </summary>
        private int MakeIntValue(AsnType value)
        {
            if (value == null || value is NoSuchInstance || value is NoSuchObject)
                return 0;
            if (value is Integer32)
                return ((Integer32 )value).Value;
            // UInteger32 is narrowed to int with a plain cast, so only values up to int.MaxValue
            // come through unchanged.
            if (value is UInteger32)
                return (int)((UInteger32)value).Value;
            return 0;
        }

        /// <summary>
        /// Same conversion as MakeIntValue, but absent or non-integer values give null. MapFrntMode
        /// depends on that to tell "not reported" from a reported code.
        /// </summary>
        private int? MakeOptionalIntValue(AsnType value)
        {
            if (value == null || value is NoSuchInstance || value is NoSuchObject)
                return null;
            if (value is Integer32)
                return ((Integer32)value).Value;
            if (value is UInteger32)
                return (int)((UInteger32)value).Value;
            // A value of an unexpected type, such as an OctetString, is treated the same as no
            // value.
            return null;
        }

        /// <summary>
        /// Builds details for devices that answered index 21, decoding status codes at positions 24
        /// to 38 into display strings. Because MakeIntValue gives 0 for missing values, an absent
        /// answer reads as code 0. That yields "Failed" for self test, "Packet" for operating mode,
        /// "No" for registration, "Disabled" for packet state and "Offline" for the second
        /// connection state. Hostname, gateway and the LLDP chassis ID are left unset.
        /// </summary>
        private DeviceDetails MakeCybertekDetailsFromSnmpResponse(Vb[] singleVariableBindings)
        {
            var values = singleVariableBindings.Select(vb => vb.Value).ToArray();

            // Read once so the chained conditional below can test it several times. For example, 4
            // gives "Connected", and 0 or anything above 5 gives "Disabled".
            var pltm = MakeIntValue(values[32]); // Packet Link Type
            var psm  = MakeIntValue(values[35]);  // Packet Status Mode
            // OperatingMode maps 0 to "Packet", 1 to "CSD" and every other value to "Disabled".
            // Family is worked out last from the same model string, index 21, that fills Model.
            var details = new DeviceDetails
            {
                // Family will be set later
                Netmask = MakeIPAddressValue(values[0]),
                SystemUptime = MakeTimeTicksValue(values[1]),
                Location = MakeStringValue(values[3]),
                Model =  MakeStringValue(values[21]),
                SerialNumber = MakeStringValue(values[22]),
                FirmwareVersion = Common.Version.Parse(MakeStringValue(values[23])),
                SelfTest = MakeIntValue(values[24]) == 1 ? "Passed" : "Failed",
                ChassisTemperature = MakeIntValue(values[25]),
                OperatingMode = MakeIntValue(values[26]) == 0 ? "Packet" : MakeIntValue(values[26]) == 1 ? "CSD" : "Disabled",
                NetworkRegistration = MakeIntValue(values[27]) == 0 ? "No" : "Yes",
                RfLevel = MakeIntValue(values[28]),
                NetworkProvider = MakeStringValue(values[29]),
                NetworkCellLocationId = MakeStringValue(values[30]),
                NetworkCellId = MakeStringValue(values[31]),
                PacketNetworkConnectionState = pltm == 5 ? "CSD fallback" :
                                               pltm == 4 ? "Connected" :  
                                               pltm == 3 ? "Connecting" :
                                               pltm == 2 ? "Waiting for activity" :
                                               pltm == 1 ? "Errored" : "Disabled" ,
                PacketNetworkCurrentSessionTime = MakeIntValue(values[33]),
                PacketNetworkTotalSessionTime = MakeIntValue(values[34]),
                CsdNetworkConnectionState = psm == 4 ? "Online" :  
                                            psm == 3 ? "Answering" :
                                            psm == 2 ? "Ringing" :
                                            psm == 1 ? "Dialing" : "Offline",
                CsdNetworkSessions = MakeIntValue(values[36]),
                CsdNetworkCurrentSessionTime = MakeIntValue(values[37]),
                CsdNetworkTotalSessionTime = MakeIntValue(values[38]),
                Family = m_vendor.Devices.ModelToFamily(MakeStringValue(values[21])),
            };

            return details;
        }

        /// <summary>
        /// Builds details for devices matching neither vendor check. Standard values come from the
        /// multi-get, and model, serial and firmware come from the chassis row when one was found.
        /// Without a chassis row, Model falls back to index 21 (usually an empty string here),
        /// Family becomes "", SerialNumber becomes "", and both firmware versions are null.
        /// </summary>
        private DeviceDetails MakeDetailsFromSnmpResponse(Vb[] singleVariableBindings, EntPhysicalTableRow physicalEntry)
        {
            var values = singleVariableBindings.Select(vb => vb.Value).ToArray();
            // The power fields give High only for the integer 2 and Low for any other integer.
            // AlarmState gives No only for 1. A non-integer value, such as NoSuchInstance, leaves
            // any of these three null.
            var details = new DeviceDetails
            {
                // Model property set below
                // Family property set below
                Netmask = MakeIPAddressValue(values[0]),
                SystemUptime = MakeTimeTicksValue(values[1]),
                Hostname = MakeStringValue(values[2]),
                Location = MakeStringValue(values[3]),
                LldpChassisId = MakeChassisId(values[4] as Integer32, values[5] as OctetString),
                DefaultGateway = values[6].ToString() == "0.0.0.0"
                            ? null
                            : MakeIPAddressValue(values[6]),
                FrntMode = MapFrntMode(MakeOptionalIntValue(values[7])),
                AvailableMemory = MakeIntValue(values[8]),
                CpuUsage1 = MakeIntValue(values[9]),
                CpuUsage5 = MakeIntValue(values[10]),
                CpuUsage15 = MakeIntValue(values[11]),
                Model = physicalEntry?.ModelName?.ToString() ?? MakeStringValue(values[21]),
                Family = physicalEntry?.ModelName == null ? "" : m_vendor.Devices.ModelToFamily(physicalEntry.ModelName.ToString()),
                SerialNumber = physicalEntry?.SerialNum?.ToString() ?? "",
                FirmwareVersion = physicalEntry?.SoftwareRev == null ? null : MakeFirmwareVersion(physicalEntry.SoftwareRev.ToString()),
                FirmwareBackupVersion = physicalEntry?.SoftwareRev == null ? null : MakeFirmwareBackupVersion(physicalEntry.SoftwareRev.ToString()),
                ChassisTemperature = MakeIntValue(values[12]),
                Power1 = values[13] is Integer32 ? (PowerState?) (((Integer32) values[13]).Value == 2 ? PowerState.High : PowerState.Low) : null,
                Power2 = values[14] is Integer32 ? (PowerState?)(((Integer32)values[14]).Value == 2 ? PowerState.High : PowerState.Low) : null,
                AlarmState = values[15] is Integer32 ? (AlarmState?) (((Integer32) values[15]).Value == 1 ? AlarmState.No : AlarmState.Yes) : null
            };

            return details;
        }

        /// <summary>
        /// Returns null unless both parts are present. The caller converts with the as operator, so
        /// an answer of the wrong type at index 4 or 5 also lands here as null.
        /// </summary>
        private LldpChassisId MakeChassisId(Integer32 chassisIdType, OctetString chassisId)
        {
            if (chassisIdType == null || chassisId == null)
                return null;
            return LldpChassisIdUtils.CreateLldpChassisId(chassisIdType, chassisId);
        }

        /// <summary>
        /// Turns an optional status code into FrntMode. The null case must be tested before the
        /// switch, because the switch reads Value.
        /// </summary>
        private FrntMode MapFrntMode(int? frntMode)
        {
            if (frntMode == null)
                return FrntMode.None;

            switch (frntMode.Value)
            {
                // A null value means not reported and gives None. Any code other than 1 or 2 is
                // treated as Disabled, not None.
                case 1: return FrntMode.FocalPoint;
                case 2: return FrntMode.Member;
                default: return FrntMode.Disabled;
            }
        }

        /// <summary>
        /// Fixes an undocumented typo where NG models return a 
        /// software version of 5.0. instead of 5.0.0
        /// </summary>
        /// <param name="version">Version number.</param>
        /// <returns>version number with typo fixed</returns>
        private string FixUpNg(string version)
        {
            // Only the exact string "5.0." is rewritten, and any other input, including "5.0.1",
            // is returned unchanged.
            if (version == "5.0.")
            {
                return "5.0.0";
            }
            return version;
        }

        // Strips away the release not version from NeOS versions such as 5.8.0-r10
        // because Common.Version can't handle this version number format.
        private static readonly Regex s_rxNeOSVersion = new Regex(@"(?<version>([0-9]+)\.([0-9]+)\.([0-9]+))-r[0-9](-[a-z]+)?",
                                                                   RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Leaves valid and special-test versions untouched. Otherwise it tries to recover the
        /// leading three-part number from a suffixed string and reparses it.
        /// </summary>
        private Common.Version AdjustForNeOS(Common.Version version)
        {
            // The regex is tried only on versions that fail parsing, so a version that already
            // parses is never shortened.
            if (version.IsValid || version.IsSpecialTestVersion)
                return version;
            // The match is not anchored. For "5.8.0-r10" it matches "5.8.0-r1" and captures
            // "5.8.0", and text before or after the match is ignored.
            var match = s_rxNeOSVersion.Match(version.ToString());
            if (match.Success)
            {
                // Only the named group is reparsed, so the result is plain major.minor.patch.
                return Common.Version.Parse(match.Groups["version"].Value);
            }
            else
            {
                // When no suffix pattern is found, the invalid version is returned as it is, not
                // replaced by null.
                return version;
            }
        }

        /// <summary>
        /// Extracts the primary firmware version from a software revision string, handling both the
        /// labelled two-version form and a bare version string.
        /// </summary>
        private Common.Version MakeFirmwareVersion(string softwareRev)
        {
            // Worked example: "primary: 5.0., backup: 4.9.1" splits on spaces into "primary:",
            // "5.0.,", "backup:" and "4.9.1". That is four parts, so it takes the labelled branch.
            var split = softwareRev.Split(' ');
            // Needs at least four parts before indexing split[3] in the backup method. A
            // three-part string falls through to the bare-version parse.
            if (split.Length > 3)
            {
                // This is the format with primary and back up/secondary versions
                if (split[0] == "primary:" && (split[2] == "backup:" || split[2] == "secondary:"))
                {
                    // Continuing the example: "5.0.," loses its trailing comma to become "5.0.",
                    // FixUpNg turns it into "5.0.0", and that is parsed and adjusted.
                    return AdjustForNeOS(Common.Version.Parse(
                        FixUpNg(split[1].TrimEnd(',')))); 
                }
            }
            // This could be the only format left... just a version, no primary and no backup version
            return AdjustForNeOS(Common.Version.Parse(softwareRev));
        }

        /// <summary>
        /// Mirrors MakeFirmwareVersion but takes the fourth token. A bare version string yields the
        /// same value as the primary version.
        /// </summary>
        private Common.Version MakeFirmwareBackupVersion(string softwareRev)
        {
            var split = softwareRev.Split(' ');
            if (split.Length > 3)
            {
                // This is the format with primary and back up/secondary versions
                if (split[0] == "primary:" && (split[2] == "backup:" || split[2] == "secondary:"))
                {
                    // Taking the example "primary: 5.0., backup: 4.9.1", this parses "4.9.1".
                    // Unlike the primary path, FixUpNg is not applied here.
                    return AdjustForNeOS(Common.Version.Parse(split[3].TrimEnd(',')));
                }
            }
            // This could be the only format left... just a version, no primary and no backup version
            return AdjustForNeOS(Common.Version.Parse(softwareRev));
        }
        /// <summary>
        /// Reads the LLDP remote table and keeps one neighbour per local port number, so a port
        /// reported several times appears once in the result.
        /// </summary>
        public IList<LldpConnectionItem> GetConnections(string snmpCommunity, IPAddress deviceIp,
                                                        System.Threading.CancellationToken cancellationToken)
        {
            // Materialised once so the table is read a single time before grouping.
            var entries = m_highLevelSnmpClient
                            .QueryTable<LldpRemTableRow>(snmpCommunity, deviceIp, cancellationToken)
                                .ToList();

            // Keyed by local port number, and each key ends up holding the entry with the largest
            // timestamp seen for that port.
            var remoteConnections = new Dictionary<int, LldpConnectionItem>();
            foreach (var entry in entries)
            {
                // Chassis and port IDs are decoded from their subtype and raw value pair. Reading
                // PortIdSubtype.Value assumes every row carries that column.
                var chassisId = LldpChassisIdUtils.CreateLldpChassisId(entry.ChassisIdSubtype, entry.ChassisId);
                var remotePortId = LldpPortIdUtils.CreateLldpPortId(entry.PortIdSubtype.Value, entry.PortId);
                var item = new LldpConnectionItem
                {
                    LocalPortNumber = (int)entry.LocalPortNum,
                    RemotePortId = remotePortId,
                    RemoteChassisId = chassisId,
                    Timestamp = entry.TimeMark,
                };

                LldpConnectionItem current;
                // Example: rows for port 3 with timestamps 100 then 250 keep the 250 row. With
                // equal timestamps the first row read stays, because the comparison is strict.
                if (remoteConnections.TryGetValue(item.LocalPortNumber, out current))
                {
                    // The later timestamped entry wins
                    if (item.Timestamp > current.Timestamp)
                    {
                        remoteConnections[item.LocalPortNumber] = item;
                    }
                }
                else
                {
                    remoteConnections.Add(item.LocalPortNumber, item);
                }
            }
            // The order of the result follows the dictionary's enumeration, not port number.
            return remoteConnections.Values.ToList();
        }

        /// <summary>
        /// Returns the PortId of the first local port with this number, or null when none matches.
        /// Ports added only because a table reported them therefore have no PortId.
        /// </summary>
        private LldpPortId FindPortId(IEnumerable<Port> ports, int portNumber)
        {
            return ports.FirstOrDefault(p => p.PortNumber.Equals(portNumber))?.PortId;
        }

        private BasePortName FindPortName(IEnumerable<Port> ports, int portNumber)
        {
            return ports.FirstOrDefault(p => p.PortNumber.Equals(portNumber))?.PortName;
        }

        /// <summary>
        /// A port number missing from the local port list is typed as Ethernet by default.
        /// </summary>
        private PortType FindPortType(IEnumerable<Port> ports, int portNumber)
        {
            return ports.FirstOrDefault(p => p.PortNumber.Equals(portNumber))?.PortType ?? PortType.Ethernet;
        }

        /// <summary>
        /// A per-port accumulator. Each table mapper sets only its own columns on the entry for
        /// that port, and everything left unset stays null, 0, or -999 for SNR. The fields are
        /// later projected onto either CommunicationDetails or CommunicationSummary.
        /// </summary>
        private class FullCommunicationDetails
        {
            public BasePortName PortName { get; set; }
            public PortType PortType { get; set; }
            public int PortNumber { get; set; }
            public LldpPortId PortId { get; set; }
            public string Link { get; set; }
            public string State { get; set; }
            /// <summary>
            /// Copied as is from the interface table's speed column.
            /// </summary>
            public ulong Speed { get; set; }
            public string Duplex { get; set; }
            public int SNR { get; set; }
            public long? TotalBytesIn { get; set; }
            public long? TotalBytesOut { get; set; }
            public int? BroadcastPacketsIn { get; set; }
            public int? MulticastPacketsIn { get; set; }
            public int? UnicastPacketsIn { get; set; }
            public int? BroadcastPacketsOut { get; set; }
            public int? MulticastPacketsOut { get; set; }
            public int? UnicastPacketsOut { get; set; }
            public int? DroppedPackets { get; set; }
            // RMON Statistics table on which Packets64Octets,
            // Packets65To127Octets, Packets128To255Octets,
            // Packets256To511Octets, Packets512To1023Octets and
            // Packets1024To1518Octets are based on
            // is supported only on TX-series devices.
            public int? Fragments { get; set; }
            public int? Oversize { get; set; }
            public int? Undersize { get; set; }
            public int? Jabber { get; set; }
            public int? FrameChecksum { get; set; }
            /// <summary>
            /// Not nullable, so a port with no RMON row reports 0 collisions rather than "unknown".
            /// </summary>
            public int Collisions { get; set; }
            public int? Packets64Octets { get; set; }
            public int? Packets65To127Octets { get; set; }
            public int? Packets128To255Octets { get; set; }
            public int? Packets256To511Octets { get; set; }
            public int? Packets512To1023Octets { get; set; }
            public int? Packets1024To1518Octets { get; set; }
            public uint? AlignmentErrors { get; set; }
            public uint? SingleCollisionFrames { get; set; }
            public uint? MultipleCollisionFrames { get; set; }
            public uint? SqeTestErrors { get; set; }
            public uint? DeferredTransmissions { get; set; }
            public uint? LateCollisions { get; set; }
            public uint? ExcessiveCollisions { get; set; }
            public uint? InternalMacTransmitErrors { get; set; }
            public uint? CarrierSenseErrors { get; set; }
            public uint? FrameTooLongs { get; set; }
            public uint? InternalMacReceiveErrors { get; set; }
            public uint? FcsErrors { get; set; }
            public uint? SymbolErrors { get; set; }

            /// <summary>
            /// Null-aware addition: an absent value leaves the running total as it is. For example,
            /// null plus 3 gives 3, 3 plus null gives 3, and null plus null stays null.
            /// </summary>
            private uint? Add(uint? currentCount, uint? value)
            {
                if (value == null) return currentCount;
                if (currentCount == null) return value;
                return value.Value + currentCount.Value;
            }

            /// <summary>
            /// Adds the 13 error counters, skipping those that are null. The result is null only
            /// when every counter is null.
            /// </summary>
            public uint? SumErrors
            {
                get
                {
                    // Starting from null rather than 0 is what lets "no counters reported" remain
                    // distinguishable from "zero errors". For example, FcsErrors 4 and
                    // LateCollisions 1 with the rest null gives 5.
                    uint? count = null;
                    count = Add(count, AlignmentErrors);
                    count = Add(count, SingleCollisionFrames);
                    count = Add(count, MultipleCollisionFrames);
                    count = Add(count, SqeTestErrors);
                    count = Add(count, DeferredTransmissions);
                    count = Add(count, LateCollisions);
                    count = Add(count, ExcessiveCollisions);
                    count = Add(count, InternalMacTransmitErrors);
                    count = Add(count, CarrierSenseErrors);
                    count = Add(count, FrameTooLongs);
                    count = Add(count, InternalMacReceiveErrors);
                    count = Add(count, SymbolErrors);
                    count = Add(count, FcsErrors);
                    return count;
                }
            }

            public int? DuplexStatus { get; set; }
            public bool? RateControlAbility { get; set; }
            public int? RateControlStatus { get; set; }
            public int? Voltage { get; set; }
            public int? Temperature { get; set; }
            public int? BiasCurrent { get; set; }
            public int? RxPower { get; set; }
            public int? TxPower { get; set; }

            /// <summary>
            /// Ports that never receive an SNR row keep this sentinel, so summaries show it for
            /// every non-DSL port and for any DSL port the SNR table does not cover.
            /// </summary>
            public FullCommunicationDetails()
            {
                SNR = -999; // SNR lower then -20 on most models mean that SNR is not reported
            }
        }

        /// <summary>
        /// Gathers statistics for one port from five tables into the shared list, then returns the
        /// accumulator matching the port's PortId, or null when none matches.
        /// </summary>
        public CommunicationDetails GetCommunicationDetails(string snmpCommunity, IPAddress deviceIp, Port localPort,
                                                            System.Threading.CancellationToken cancellationToken)
        {
            var communicationData = new List<FullCommunicationDetails>();
            // The single port is wrapped in a list so the same readers used for summaries can run
            // here.
            var localPorts = new List<Port>() {localPort};
            // Tries the shared interface-index-to-port-number mapping first and uses the local
            // fallback only when that mapping comes back empty.
            var indexMap = CommonSnmpQueries.GetInterfaceIndexToPortNumberMapping(m_highLevelSnmpClient,
                                                                                  snmpCommunity, deviceIp,
                                                                                  cancellationToken,
                                                                                  localPorts);
            // In the fallback, each interface index maps to itself. For example, ifIndex 3 becomes
            // port 3, which only matches when port numbers equal interface indexes.
            if (indexMap.Count == 0)
            {
                indexMap = GetInterfaceIndexMap(snmpCommunity, deviceIp, localPorts, cancellationToken);
            }

            // RMON runs first and ignores the index map, numbering ports as row index plus 1. It
            // can therefore add entries for ports outside the requested one, and the later readers
            // fill whichever of those entries share a port number with the map.
            GetRMONStatistics(snmpCommunity, communicationData, deviceIp, localPorts, cancellationToken);
            GetIfEntries(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            GetIfXEntries(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            GetDot3Stats(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            GetSfpDdm(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            
            // Entries created for unrequested port numbers carry whatever PortId FindPortId found,
            // so only the entry for the requested port's number is expected to match here.
            var communication = communicationData.FirstOrDefault(n => n.PortId == localPort.PortId);

            if (communication == null) return null;

            return MapCommunicationDetails(communication);
        }

        /// <summary>
        /// Builds one summary per port that any reader touched, from the interface, MAU, SNR and
        /// Ethernet-statistics tables. Only ports present in the index map get entries, since all
        /// four readers filter through it.
        /// </summary>
        public IList<CommunicationSummary> GetCommunicationSummary(string snmpCommunity, IPAddress deviceIp,
                                                                   IList<Port> localPorts,
                                                                   System.Threading.CancellationToken cancellationToken)
        {
            var communicationData = new List<FullCommunicationDetails>();
            var indexMap = CommonSnmpQueries.GetInterfaceIndexToPortNumberMapping(m_highLevelSnmpClient,
                                                                                  snmpCommunity, deviceIp,
                                                                                  cancellationToken,
                                                                                  localPorts);
            // Same fallback as GetCommunicationDetails: interface indexes stand in for port
            // numbers when the shared mapping is empty.
            if (indexMap.Count == 0)
            {
                indexMap = GetInterfaceIndexMap(snmpCommunity, deviceIp, localPorts, cancellationToken);
            }
            // Reader order matters only where two tables set the same field, and these four write
            // disjoint fields. The list order, and so the summary order, follows which table first
            // mentions each port, which is usually the interface table.
            GetIfEntries(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            GetMauEntries(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            GetSNR(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);
            GetDot3Stats(snmpCommunity, communicationData, deviceIp, localPorts, indexMap, cancellationToken);

            // Every accumulator becomes a summary, in the list's order.
            return MapCommunicationSummary(communicationData);
        }

        /// <summary>
        /// Builds an identity map over the interface-table rows whose index equals some local
        /// port's InterfaceIndex. Interface-table rows with no matching local port are left out.
        /// </summary>
        private IDictionary<int, int> GetInterfaceIndexMap(string snmpCommunity, IPAddress deviceIp,
                                                          IList<Port> localPorts,
                                                          System.Threading.CancellationToken cancellationToken)
        {
            // ToDictionary throws on a repeated index, so each interface-table index is expected
            // to appear once.
            var indexMap = m_highLevelSnmpClient
                            .QueryTable<IfTableRow>(snmpCommunity, deviceIp, cancellationToken)
                            .Where(entry => localPorts.Any(p => p.InterfaceIndex == entry.Index))
                            .ToDictionary(entry => (int) entry.Index, entry => (int) entry.Index);
            return indexMap;
        }

        /// <summary>
        /// Reads the MAU interface table and hands each row to MapMauData, which ignores interface
        /// indexes missing from the map.
        /// </summary>
        private void GetMauEntries(string snmpCommunity, IList<FullCommunicationDetails> statistics,
                                   IPAddress deviceIp, IList<Port> localPorts, IDictionary<int, int> interfaceIndexToPortNumberMap,
                                   System.Threading.CancellationToken cancellationToken)
        {
            var ifMauEntries = m_highLevelSnmpClient
                .QueryTable<IfMauTableRow>(snmpCommunity, deviceIp, cancellationToken);

            foreach (var ifMauEntry in ifMauEntries)
            {
                MapMauData(ifMauEntry, localPorts, statistics, interfaceIndexToPortNumberMap);
            }
        }

        /// <summary>
        /// Reads the Ethernet statistics table and hands each row to MapDot3StatsData, which drops
        /// rows whose index is not in the map.
        /// </summary>
        private void GetDot3Stats(string snmpCommunity, IList<FullCommunicationDetails> statistics,
                                  IPAddress deviceIp, IList<Port> localPorts, IDictionary<int, int> interfaceIndexToPortNumberMap,
                                  System.Threading.CancellationToken cancellationToken)
        {
            var dot3StatsEntries = m_highLevelSnmpClient
                .QueryTable<Dot3StatsTableRow>(snmpCommunity, deviceIp, cancellationToken);

            foreach (var dot3StatsEntry in dot3StatsEntries)
            {
                MapDot3StatsData(dot3StatsEntry, localPorts, statistics, interfaceIndexToPortNumberMap);
            }
        }

        /// <summary>
        /// Reads the optical-module diagnostics table for voltage, temperature, bias current and
        /// power levels, mapped per port through the index map.
        /// </summary>
        private void GetSfpDdm(string snmpCommunity, IList<FullCommunicationDetails> statistics,
                               IPAddress deviceIp, IList<Port> localPorts, IDictionary<int, int> interfaceIndexToPortNumberMap,
                               System.Threading.CancellationToken cancellationToken)
        {
            var sfpDdmEntries = m_highLevelSnmpClient
                .QueryTable<SfpDdmPortTableRow>(snmpCommunity, deviceIp, cancellationToken);

            foreach (var sfpDdmEntry in sfpDdmEntries)
            {
                MapSfpDdmData(sfpDdmEntry, localPorts, statistics, interfaceIndexToPortNumberMap);
            }
        }

        /// <summary>
        /// Copies the five diagnostic readings onto the port's accumulator. Readings absent from
        /// the row become null instead of throwing.
        /// </summary>
        private void MapSfpDdmData(SfpDdmPortTableRow row, IList<Port> localPorts,
                                   IList<FullCommunicationDetails> statistics,
                                   IDictionary<int, int> interfaceIndexToPortNumberMap)
        {
            // many OIDs are indexedw by the if index, but we only care about a subset of them,
            // and those are indexed with the actual port number.
            int portNumber;
            // A row whose interface index is not in the map belongs to a port the caller did not
            // ask about and is skipped without creating an entry.
            if (!interfaceIndexToPortNumberMap.TryGetValue((int)row.Index, out portNumber)) return;

            // Finds or creates the accumulator, so the diagnostics land on the same entry as any
            // statistics already mapped for this port.
            var communication = LookupFullCommunicationDetails(statistics, portNumber, localPorts);
            communication.Voltage = ToNullable(row.Voltage);
            communication.Temperature = ToNullable(row.Temperature);
            communication.BiasCurrent = ToNullable(row.BiasCurrent);
            communication.RxPower = ToNullable(row.RxPower);
            communication.TxPower = ToNullable(row.TxPower);
        }

        /// <summary>
        /// Unlike the other readers it takes no index map, because MapRMONData computes port
        /// numbers directly from each row's index.
        /// </summary>
        private void GetRMONStatistics(string snmpCommunity, IList<FullCommunicationDetails> statistics,
                                       IPAddress deviceIp, IList<Port> localPorts,
                                       System.Threading.CancellationToken cancellationToken)
        {
            var rmonEntries = m_highLevelSnmpClient
                .QueryTable<EtherStatsTableRow>(snmpCommunity, deviceIp, cancellationToken);

            foreach (var rmonEntry in rmonEntries)
            {
                MapRMONData(rmonEntry, localPorts, statistics);
            }
        }

        /// <summary>
        /// Reads the interface table and maps counters, speed and link state for ports in the index
        /// map.
        /// </summary>
        private void GetIfEntries(string snmpCommunity, IList<FullCommunicationDetails> statistics,
                                  IPAddress deviceIp, IList<Port> localPorts, IDictionary<int, int> interfaceIndexToPortNumberMap,
                                  System.Threading.CancellationToken cancellationToken)
        {
            var ifEntries = m_highLevelSnmpClient
                .QueryTable<IfTableRow>(snmpCommunity, deviceIp, cancellationToken);

            foreach (var ifEntry in ifEntries)
            {
                MapIfData(ifEntry, localPorts, statistics, interfaceIndexToPortNumberMap);
            }
        }

        /// <summary>
        /// Reads the extended interface table for multicast and broadcast counters, mapped through
        /// the same index map.
        /// </summary>
        private void GetIfXEntries(string snmpCommunity, IList<FullCommunicationDetails> statistics,
                                   IPAddress deviceIp, IList<Port> localPorts, IDictionary<int, int> interfaceIndexToPortNumberMap,
                                   System.Threading.CancellationToken cancellationToken)
        {
            var ifXentries = m_highLevelSnmpClient
                .QueryTable<IfXTableRow>(snmpCommunity, deviceIp, cancellationToken);

            foreach (var ifXEntry in ifXentries)
            {
                MapIfXData(ifXEntry, localPorts, statistics, interfaceIndexToPortNumberMap);
            }
        }

        /// <summary>
        /// Skips the request entirely when no requested port is DSL, so non-DSL devices are spared
        /// the extra table read.
        /// </summary>
        private void GetSNR(string snmpCommunity, IList<FullCommunicationDetails> statistics, IPAddress deviceIp,
                            IList<Port> localPorts, IDictionary<int, int> interfaceIndexToPortNumberMap,
                            System.Threading.CancellationToken cancellationToken)
        {
            // SNR is only available on models with 2 DSL ports.
            if (localPorts.All(p => p.PortType != PortType.Dsl))
                return;

            // The table OID is passed explicitly to QueryTable, unlike the other readers here,
            // which rely on the row type alone.
            var shdsl2EndpointTableOid = new Oid("1.3.6.1.2.1.10.48.1.5.1.2");
            var shdsl2EndpointCurrTable = m_highLevelSnmpClient
                .QueryTable<Hdsl2ShdslEndpointCurrTableRow>(snmpCommunity, deviceIp, cancellationToken, shdsl2EndpointTableOid);

            foreach (var row in shdsl2EndpointCurrTable)
            {
                MapSNRData(row, localPorts, statistics, interfaceIndexToPortNumberMap);
            }
        }

        /// <summary>
        /// Reads the same OID as index 21 of the basic multi-get on its own. A null answer gives an
        /// empty string.
        /// </summary>
        public string GetMRDModelName(string snmpCommunity, IPAddress deviceIp)
        {
            var mrdModelNameOid = new Oid("1.3.6.1.4.1.16177.1.200.1.1.0");
            return m_highLevelSnmpClient.QuerySingleValue(snmpCommunity, deviceIp, mrdModelNameOid)?.ToString() ?? "";

        }

        /// <summary>
        /// Find-or-create by port number. It is the only place accumulators are added to the list,
        /// so each port number appears at most once and every mapper for that port writes to the
        /// same object.
        /// </summary>
        private FullCommunicationDetails LookupFullCommunicationDetails(IList<FullCommunicationDetails> communicationDetails, int portNumber, IList<Port> localPorts) 
        {
            // The match is on PortNumber only, not PortId, so entries created for an unrequested
            // port number are reused the same way.
            var communication = communicationDetails.FirstOrDefault(d => d.PortNumber.Equals(portNumber));
            if (communication == null)
            {
                communication = new FullCommunicationDetails
                {
                    PortName = FindPortName(localPorts, portNumber),
                    PortType = FindPortType(localPorts, portNumber),
                    PortNumber = portNumber,
                    PortId = FindPortId(localPorts, portNumber),
                };
                // The new entry is appended, so list order records which port was first mentioned
                // by any table.
                communicationDetails.Add(communication);
            }

            return communication;
        }


        /// <summary>
        /// Lifts an optional counter to a nullable value, so a column the device omitted stays null
        /// rather than becoming 0.
        /// </summary>
        private uint? ToNullable(UInteger32 value)
        {
            return value?.Value;
        }

        private int? ToNullable(Integer32 value)
        {
            return value?.Value;
        }

        /// <summary>
        /// Maps Ethernet error counters and duplex status for mapped ports. Null columns stay null,
        /// so SumErrors skips them.
        /// </summary>
        private void MapDot3StatsData(Dot3StatsTableRow row, IList<Port> localports,
                                      IList<FullCommunicationDetails> statistics, 
                                      IDictionary<int, int> interfaceIndexToPortNumberMap)
        {

            int portNumber;
            if (!interfaceIndexToPortNumberMap.TryGetValue((int)row.Index, out portNumber)) return;

            var communication = LookupFullCommunicationDetails(statistics, portNumber, localports);
            // Assigned directly, as the row already exposes this column in the accumulator's
            // nullable type.
            communication.FcsErrors = row.FcsErrors;
            communication.SingleCollisionFrames = ToNullable(row.SingleCollisionFrames);
            communication.MultipleCollisionFrames = ToNullable(row.MultipleCollisionFrames);
            communication.SqeTestErrors = ToNullable(row.SqeTestErrors);
            communication.DeferredTransmissions = ToNullable(row.DeferredTransmissions);
            communication.LateCollisions = ToNullable(row.LateCollisions);
            communication.ExcessiveCollisions = ToNullable(row.ExcessiveCollisions);
            communication.InternalMacReceiveErrors = ToNullable(row.InternalMacReceiveErrors);
            communication.DuplexStatus = ToNullable(row.DuplexStatus);
        }

        /// <summary>
        /// Maps RMON counters without the index map, taking row index plus 1 as the port number.
        /// For example, row index 2 goes to port 3. Every RMON row creates or updates an entry,
        /// whether or not that port was requested.
        /// </summary>
        private void MapRMONData(EtherStatsTableRow row, IList<Port> localports,
                                 IList<FullCommunicationDetails> statistics)
        {
            // NOTE: RMON Statistics OIDs are indexed by what appears to be
            // an arbitrary number. TX-2020 doesn't report 
            // RMON Statistics OID for PortNumber 2, instead it jumps 
            // straight to PortNumber 3. The only explanation that I can
            // give of this is what may the only RMON statistics OID
            // entry the TX-2020 has for port 3 (the packet dual modem 
            // port of the TX-2020) is purposefully set to 1 so indicate
            // that it is port 3 and not port 2, due to the missing
            // RMON OID entry for port 2.
            int portNumber = (int)row.Index;
            // This shift is applied to every row, not only to one device type, so row 1 always
            // lands on port 2.
            portNumber++;
            var communication = LookupFullCommunicationDetails(statistics, portNumber, localports);
            communication.Undersize = (int)(row.UndersizePkts).Value;
            communication.Oversize = (int)(row.OversizePkts).Value;
            communication.Fragments = (int)(row.Fragments).Value;
            communication.Jabber = (int)(row.Jabbers).Value;
            communication.Collisions = (int)row.Collisions.Value;
            communication.Packets64Octets = (int)row.Pkts64Octets.Value;
            communication.Packets65To127Octets = (int)row.Pkts65to127Octets.Value;
            communication.Packets128To255Octets = (int)row.Pkts128to255Octets.Value;
            communication.Packets256To511Octets = (int)row.Pkts256to511Octets.Value;
            communication.Packets512To1023Octets = (int)row.Pkts512to1023Octets.Value;
            communication.Packets1024To1518Octets = (int)row.Pkts1024to1518Octets.Value;
        }

        /// <summary>
        /// Maps unicast and byte counters, speed and link state for ports found in the index map.
        /// </summary>
        private void MapIfData(IfTableRow ifTableRow, IList<Port> localports, IList<FullCommunicationDetails> statistics, IDictionary<int, int> ifIndexToPortNumberMap)
        {
            // many OIDs are indexedw by the if index, but we only care about a subset of them,
            // and those are indexed with the actual port number.
            int portNumber;
            // Rows for interfaces outside the map are dropped before any entry is created.
            if (!ifIndexToPortNumberMap.TryGetValue((int)ifTableRow.Index, out portNumber)) return;
            
            var communication = LookupFullCommunicationDetails(statistics, portNumber, localports);
            communication.UnicastPacketsIn = (int)ifTableRow.InUcastPkts.Value;
            communication.UnicastPacketsOut = (int)(ifTableRow.OutUcastPkts).Value;
            communication.TotalBytesIn = (long)ifTableRow.InOctets.Value;
            communication.TotalBytesOut = (long)ifTableRow.OutOctets.Value;
            communication.Speed = ifTableRow.Speed.Value;
            // ifOperStatus codes 1 to 7 become names, and anything else becomes an empty string.
            communication.Link = MapLinkState(ifTableRow.OperStatus.Value);
        }

        /// <summary>
        /// Adds multicast and broadcast counters for mapped ports to entries the interface-table
        /// reader may already have created.
        /// </summary>
        private void MapIfXData(IfXTableRow ifXTableRow, IList<Port> localports, IList<FullCommunicationDetails> statistics, IDictionary<int, int> ifIndexToPortNumberMap)
        {
            // many OIDs are indexedw by the if index, but we only care about a subset of them,
            // and those are indexed with the actual port number.
            int portNumber;
            if (!ifIndexToPortNumberMap.TryGetValue((int)ifXTableRow.Index, out portNumber)) return;
            
            var communication = LookupFullCommunicationDetails(statistics, portNumber, localports);
            communication.MulticastPacketsIn = (int)ifXTableRow.InMulticastPkts.Value;
            communication.BroadcastPacketsIn = (int)ifXTableRow.InBroadcastPkts.Value;
            communication.MulticastPacketsOut = (int)ifXTableRow.OutMulticastPkts.Value;
            communication.BroadcastPacketsOut = (int)ifXTableRow.OutBroadcastPkts.Value;
        }

        /// <summary>
        /// Sets duplex from the MAU type OID and the MAU state from the status code for mapped
        /// ports.
        /// </summary>
        private void MapMauData(IfMauTableRow ifMauTableRow, IList<Port> localports, IList<FullCommunicationDetails> statistics, IDictionary<int, int> ifIndexToPortNumberMap)
        {
            // many OIDs are indexedw by the if index, but we only care about a subset of them,
            // and those are indexed with the actual port number.
            int portNumber;
            if (!ifIndexToPortNumberMap.TryGetValue((int)ifMauTableRow.IfIndex, out portNumber)) return;

            var communication = LookupFullCommunicationDetails(statistics, portNumber, localports);
            // Duplex depends only on the last arc of the type OID, through MapDuplex.
            communication.Duplex = MapDuplex(ifMauTableRow.Type);
            communication.State = MapMauState(ifMauTableRow.Status.Value);
        }

        /// <summary>
        /// Replaces the -999 default with the current SNR margin for mapped DSL ports.
        /// </summary>
        private void MapSNRData(Hdsl2ShdslEndpointCurrTableRow row, IList<Port> localports, IList<FullCommunicationDetails> statistics, IDictionary<int, int> ifIndexToPortNumberMap)
        {
            // many OIDs are indexedw by the if index, but we only care about a subset of them,
            // and those are indexed with the actual port number.
            int portNumber;
            if (!ifIndexToPortNumberMap.TryGetValue((int)row.Index, out portNumber)) return;

            var networkStatistics = LookupFullCommunicationDetails(statistics, portNumber, localports);
            // If several rows map to the same port, the last row read sets the value.
            networkStatistics.SNR = row.CurrSnrMgn.Value;
        }

        /// <summary>
        /// Decodes interface operational status 1 to 7. Unknown codes give "" rather than an
        /// exception, so an odd value shows as blank.
        /// </summary>
        private string MapLinkState(int id)
        {
            switch (id)
            {
                case 1:
                    return "Up";
                case 2:
                    return "Down";
                case 3:
                    return "Testing";
                case 4:
                    return "Unknown";
                case 5:
                    return "Dormant";
                case 6:
                    return "Not Present";
                case 7:
                    return "Lower Layer Down";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Decodes MAU status codes 1 to 6. Any other value gives an empty string.
        /// </summary>
        private string MapMauState(int id)
        {
            switch (id)
            {
                case 1:
                    return "Other";
                case 2:
                    return "Unknown";
                case 3:
                    return "Operational";
                case 4:
                    return "Standby";
                case 5:
                    return "Shutdown";
                case 6:
                    return "Reset";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Classifies duplex from the last arc of a MAU type OID. Arcs in neither list, including
        /// those for other media, give an empty string.
        /// </summary>
        private string MapDuplex(Oid oid)
        {
            // Reads only the final arc. For example, an OID ending in .16 returns "Full" and one
            // ending in .15 returns "Half".
            switch (oid[oid.Length-1])
            {
                // FastEther half duplex
                case 10:
                case 12:
                case 15:
                case 17:
                case 19:
                case 21:
                case 23:
                case 25:
                case 27:
                case 29:
                    return "Half";

                // FastEther full duplex
                case 11:
                case 13:
                case 16:
                case 18:
                case 20:
                case 22:
                case 24:
                case 26:
                case 28:
                case 30:
                case 54:
                case 56:
                case 57:
                case 58:
                    return "Full";

                default:
                    return "";
            }
        }

        #endregion

        #region Mapping

        /// <summary>
        /// Copies the accumulator onto the detailed result. The label is the port name's text, or
        /// "" when the port has no name. Duplex, speed, state and SNR are not part of this result
        /// type.
        /// </summary>
        private CommunicationDetails MapCommunicationDetails(FullCommunicationDetails data)
        {
            return new CommunicationDetails()
            {
                BroadcastPacketsIn = data.BroadcastPacketsIn,
                BroadcastPacketsOut = data.BroadcastPacketsOut,
                Collisions = data.Collisions,
                DroppedPackets = data.DroppedPackets,
                Fragments = data.Fragments,
                FrameChecksum = data.FrameChecksum,
                Jabber = data.Jabber,
                Link = data.Link,
                MulticastPacketsIn = data.MulticastPacketsIn,
                MulticastPacketsOut = data.MulticastPacketsOut,
                Oversize = data.Oversize,
                Packets1024To1518Octets = data.Packets1024To1518Octets,
                Packets128To255Octets = data.Packets128To255Octets,
                Packets256To511Octets = data.Packets256To511Octets,
                Packets512To1023Octets = data.Packets512To1023Octets,
                Packets64Octets = data.Packets64Octets,
                Packets65To127Octets = data.Packets65To127Octets,
                PortId = data.PortId,
                PortLabel = data.PortName?.ToString() ?? "",
                TotalBytesIn = data.TotalBytesIn,
                TotalBytesOut = data.TotalBytesOut,
                Undersize = data.Undersize,
                UnicastPacketsIn = data.UnicastPacketsIn,
                UnicastPacketsOut = data.UnicastPacketsOut,
                AlignmentErrors = data.AlignmentErrors,
                SingleCollisionFrames = data.SingleCollisionFrames,
                MultipleCollisionFrames = data.MultipleCollisionFrames,
                SqeTestErrors = data.SqeTestErrors,
                DeferredTransmissions = data.DeferredTransmissions,
                LateCollisions = data.LateCollisions,
                ExcessiveCollisions = data.ExcessiveCollisions,
                InternalMacTransmitErrors = data.InternalMacTransmitErrors,
                CarrierSenseErrors = data.CarrierSenseErrors,
                FrameTooLongs = data.FrameTooLongs,
                InternalMacReceiveErrors = data.InternalMacReceiveErrors,
                SymbolErrors = data.SymbolErrors,
                FcsErrors = data.FcsErrors,
                SumErrors = data.SumErrors,
                Voltage = data.Voltage,
                Temperature = data.Temperature,
                BiasCurrent = data.BiasCurrent,
                RxPower = data.RxPower,
                TxPower = data.TxPower
            };
        }

        /// <summary>
        /// Projects each accumulator onto a summary, keeping list order. Ports never touched by the
        /// interface-table reader carry a null Link and a zero Speed.
        /// </summary>
        private List<CommunicationSummary> MapCommunicationSummary(IEnumerable<FullCommunicationDetails> data)
        {
            return data.Select(item => new CommunicationSummary()
                                {
                                    Duplex = item.Duplex,
                                    FcsErrors = item.FcsErrors,
                                    Link = item.Link,
                                    PortId = item.PortId,
                                    PortType = item.PortType,
                                    PortName = item.PortName,
                                    Speed = item.Speed,
                                    State = item.State,
                                    SNR = item.SNR,
                                    TotalBytesIn = item.TotalBytesIn,
                                    TotalBytesOut = item.TotalBytesOut
                                }).ToList();
        }

        #endregion
    }
}
