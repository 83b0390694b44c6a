/*
 * Collects incoming SNMP traps into a bounded in-memory list of TrapEntry records for the open
 * project's physical network. The constructor subscribes to the trap host, and each trap is passed
 * through the UI thread synchronizer, matched to a device node by IP, given a readable label and a
 * severity, appended under a lock, and announced through TrapAdded. MakeTrapLabel dispatches on
 * the parsed TrapId to small Format helpers, which scan the varbind details for specific OIDs and
 * write "<unknown>" for anything they do not find. Readers go through LockedQuery, which runs
 * their query while holding the same lock the writer uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Models.PhysicalNetwork;
using System.Collections;
using DorroZa.Services;
using SnmpSharpNet;

using log4net;

namespace DorroZa.ApplicationServices.Traps
{
    public class TrapDatabase : ITrapDatabase
    {
        /// <summary>
        /// The oldest entry is at index 0 and the newest at the end. The list is also the lock
        /// object shared by the trap handler and LockedQuery.
        /// </summary>
        private readonly IList<TrapEntry> m_database = new List<TrapEntry>();

        /// <summary>
        /// The parser is called twice per stored trap, once by MakeTrapLabel and once by
        /// MakeSeverityCode.
        /// </summary>
        private readonly ISnmpTrapParser m_snmpTrapParser;

        /// <summary>
        /// Only MakeSeverityCode writes to this log.
        /// </summary>
        private readonly ILog m_log;

        // lff-mau-mib (LFF Redundancy)
        //-----------------------------------------------------------
        private static readonly string LffPortIfName = "1.3.6.1.4.1.16177.2.1.2.1.1.2";
        /// <summary>
        /// GetLffInformation compares both LFF OIDs with Equals, so only a varbind whose OID is
        /// exactly this string is read.
        /// </summary>
        private static readonly string LffStatus = "1.3.6.1.4.1.16177.2.1.2.1.1.3";

        // entity-sensor-mib
        //--------------------------------------------------------------
        // EntityPhysical
        // is base OID
        // e.g. .1.3.6.1.2.1.47.1.1.1.1.2.2  = Device description
        //      .1.3.6.1.2.1.47.1.1.1.1.7.2  = Name
        private static readonly string EntPhysicalName = "1.3.6.1.2.1.47.1.1.1.1.7";
        // EntityPhySensorTable
        // equal to base OID + any index (.2)
        // .1.3.6.1.2.1.99.1.1.1.4  = entPhySensorValue
        private static readonly string EntPhySensorValue = "1.3.6.1.2.1.99.1.1.1.4";

        // sfp-ddm-mib
        //--------------------------------------------------------------
        // OID base shouldn't change
        private static readonly string SfpDdmPortIfName = "1.3.6.1.4.1.16177.2.1.2.2.1.1.2";

        // snr-mib
        //--------------------------------------------------------------
        private static readonly string SnrCurrentValue = "1.3.6.1.2.1.10.48.1.5.1.2";
        /// <summary>
        /// GetSnrValue matches both SNR OIDs as prefixes, so any instance suffix after them is
        /// accepted.
        /// </summary>
        private static readonly string SnrThresholdValue = "1.3.6.1.2.1.10.48.1.11.1.3.3";

        /// <summary>
        /// All six dependencies are required. Only the parser and the log are kept in fields; the
        /// host, synchronizer, settings and global state are used only here or captured by the trap
        /// handler closure below.
        /// </summary>
        public TrapDatabase(ISnmpTrapHost snmpTrapHost, IUIThreadSynchronizer uiThreadSynchronizer, IAppSettings appSettings, IGlobalState globalState, ISnmpTrapParser snmpTrapParser, ILog log)
        {
            if (snmpTrapHost == null)
            {
                throw new ArgumentNullException("snmpTrapHost");
            }

            if (uiThreadSynchronizer == null)
            {
                throw new ArgumentNullException("uiThreadSynchronizer");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            if (globalState == null)
            {
                throw new ArgumentNullException("globalState");
            }

            if (snmpTrapParser == null)
            {
                throw new ArgumentNullException("snmpTrapParser");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            m_snmpTrapParser = snmpTrapParser;

            m_log = log;

            // The host's callback does no work itself beyond queueing a callback through
            // CallAsync. The network lookup, parsing, list update and TrapAdded all run inside
            // that queued callback.
            snmpTrapHost.TrapEvent += (timestamp, address, trapOid, collection) =>
            {
                uiThreadSynchronizer.CallAsync(() =>
                {
                    // The project is read when the callback runs, not when the trap arrived. If no
                    // project is open or it has no physical network, the trap is dropped and
                    // nothing is stored or raised.
                    INetwork network = globalState.CurrentlyOpenProject?.PhysicalNetwork;
                    if (network == null)
                    {
                        return;
                    }

                    // The varbinds are copied once into OidTuple records, with the OID as a dotted
                    // string. These become the entry's Details and feed every Format helper, while
                    // the raw VbCollection still goes to the parser and to the address-conflict
                    // helpers.
                    var details = collection.Select(i => new OidTuple { Oid = i.Oid.ToString(), Value = i.Value }).ToList();

                    // Only traps whose sender address equals a known device node's IP are kept.
                    // Traps from unknown senders are discarded here, before any stored entry is
                    // trimmed.
                    var matchingNode = network.Nodes.OfType<IDeviceNode>().FirstOrDefault(n => n.IPAddress != null && n.IPAddress.Equals(address));
                    if (matchingNode == null)
                    {
                        return;
                    }

                    // Label and severity each parse the trap separately. A parse failure therefore
                    // yields the "Unrecognizable trap" label and severity Nothing, and the failure is
                    // logged once, from the severity path.
                    var entry = new TrapEntry
                    {
                        TimestampUtc = timestamp,
                        DeviceAddress = address,
                        Label = MakeTrapLabel(network, trapOid, collection, address, details),
                        Details = details,
                        Hostname = matchingNode.Hostname,
                        Location = matchingNode.Location,
                        Severity = MakeSeverityCode(trapOid, collection)
                    };

                    // Trimming and the add are locked, which keeps them exclusive with LockedQuery
                    // readers.
                    lock (m_database)
                    {
                        // Removes entries from the front until there is room for one more, so at
                        // most SnmpTrapItemRetainCount entries remain after the add. For example,
                        // with a retain count of 100 and 100 entries stored, the single oldest
                        // entry is removed. If the setting was lowered since the last trap,
                        // several entries go in one pass.
                        while (m_database.Count + 1 > appSettings.SnmpTrapItemRetainCount)
                        {
                            m_database.RemoveAt(0);
                        }

                        m_database.Add(entry);
                    }
                    // TrapAdded is raised after the lock is released, so its handlers run without
                    // holding off other writers or LockedQuery readers.
                    this.TrapAdded?.Invoke(entry);
                }, false);
            };
        }

        /// <summary>
        /// Maps the parsed TrapId to a one-line text. Link traps look up a port name, and the LFF,
        /// sensor, DDM and SNR traps delegate to Format helpers that read the details. Status and
        /// ring traps return fixed text. Any ArgumentException raised inside the try, whether from
        /// the parser or from a helper, yields the unrecognizable label.
        /// </summary>
        private string MakeTrapLabel(INetwork network, Oid trapOid, VbCollection collection, IPAddress address, IEnumerable<OidTuple> details)
        {
            try
            {
                var trapId = m_snmpTrapParser.Parse(trapOid, collection);

                switch (trapId)
                {
                    case TrapId.LinkUp: // WeIntern::linkUp
                        {
                            // An empty result means no vendor port matched, and the label falls
                            // back to plain "Link up"; a match on a port named "X1" gives "Link
                            // up, port: X1".
                            string tmpPortName = MapPortDescriptionFromLinkUpDownTrap(network, address, details);
                            if (tmpPortName.Length > 0)
                            {
                                return $"Link up, port: {tmpPortName}"; 
                            }
                        }
                        return "Link up";
                    case TrapId.LinkDown: // WeIntern::linkDown
                        {
                            // This is the same port lookup as for link up; the braces scope
                            // tmpPortName so it can be declared again in this case.
                            string tmpPortName = MapPortDescriptionFromLinkUpDownTrap(network, address, details);
                            if (tmpPortName.Length > 0)
                            {
                                return $"Link down, port: {tmpPortName}"; 
                            }

                        }
                        return "Link down";
                    case TrapId.LffRemoteLinkUp: // WeIntern::remoteLinkUp
                        // The LFF, digital-in, power supply, temperature, DDM and SNR cases read
                        // their values from details rather than from the raw collection.
                        return FormatLffRemoteLinkUp(details);
                    case TrapId.LffRemoteLinkFail: // WeIntern::remoteLinkFail
                        return FormatLffRemoteLinkFail(details);
                    case TrapId.DigitalInHigh: // tiDigitalInHigh
                        return FormatDigitalInHigh(details);
                    case TrapId.DigitalInLow: // tiDigitalInLow
                        return FormatDigitalInLow(details);
                    case TrapId.PowerSupplyHigh: // tiPowerSupplyHigh
                        return FormatPowerSupplyHigh(details);
                    case TrapId.PowerSupplyLow: // tiPowerSupplyLow
                        return FormatPowerSupplyLow(details);
                    case TrapId.TemperatureHigh: // tiTemperatureHigh
                        return FormatTemperatureHigh(details);
                    case TrapId.TemperatureLow: // tiTemperatureLow
                        return FormatTemperatureLow(details);
                    case TrapId.DdmBiasCurrentHigh: // tiDdmBiasCurrentHigh
                        return FormatDdmBiasCurrentHigh(details);
                    case TrapId.DdmBiasCurrentLow: // tiDdmBiasCurrentLow
                        return FormatDdmBiasCurrentLow(details);
                    case TrapId.DdmRxPowerHigh: // tiDdmRxPowerHigh
                        return FormatDdmRxPowerHigh(details);
                    case TrapId.DdmRxPowerLow: // tiDdmRxPowerLow
                        return FormatDdmRxPowerLow(details);
                    case TrapId.DdmTxPowerHigh: // tiDdmTxPowerHigh
                        return FormatDdmTxPowerHigh(details);
                    case TrapId.DdmTxPowerLow: // tiDdmTxPowerLow
                        return FormatDdmTxPowerLow(details);
                    case TrapId.DdmTemperatureHigh: // tiDdmTemperatureHigh
                        return FormatDdmTemperatureHigh(details);
                    case TrapId.DdmTemperatureLow: // tiDdmTemperatureLow
                        return FormatDdmTemperatureLow(details);
                    case TrapId.DdmVoltageHigh: // tiDdmVoltageHigh
                        return FormatDdmVoltageHigh(details);
                    case TrapId.DdmVoltageLow: // tiDdmVoltageLow
                        return FormatDdmVoltageLow(details);
                    case TrapId.SnrMarginCrossed: // tiSnrMarginCrossed
                        return FormatSnrMarginCrossed(details);
                    // The summary status and FRNT ring labels are fixed text and ignore the
                    // varbinds.
                    case TrapId.SummaryStatusOk: // tiStatusOk
                        return "Summary status: Ok";
                    case TrapId.SummaryStatusWarning: // tiStatusWarning
                        return "Summary status: Warning";
                    case TrapId.FrntRingUp: // tiFrntRingUp
                        return "FRNT ring up";
                    case TrapId.FrntRingDown: // tiFrntRingDown
                        return "FRNT ring down";
                    // The generic TrapId.Unknown value reads the same as any unmapped id.
                    case TrapId.Unknown:
                        return "Unknown";
                    case TrapId.AddressConflictDetected: // tiAddressConflictDetected
                        // The address-conflict helpers read the raw VbCollection instead of
                        // details and compare the string form of each varbind's Oid.
                        return FormatAddressConflict(true, collection);
                    case TrapId.AddressConflictCleared: // tiAddressConflictRemoved
                        return FormatAddressConflict(false, collection);
                    default:
                        // Any TrapId without its own case gets the same text as TrapId.Unknown.
                        return "Unknown";
                }
            }
            catch (ArgumentException)
            {
                return "Unrecognizable trap (could not parse data)";
            }
        }

        /// <summary>
        /// Looks up the severity for the parsed trap id. Ids missing from the table, and any
        /// exception during parsing, give Nothing, so a severity is always produced.
        /// </summary>
        private SeverityCode MakeSeverityCode(Oid trapOid, VbCollection collection)
        {
            SeverityCode severityCode;
            try
            {
                var trapId = m_snmpTrapParser.Parse(trapOid, collection);

                if (!s_trapIdToSeverityCodes.TryGetValue(trapId, out severityCode))
                {
                    severityCode = SeverityCode.Nothing;
                }
            }
            catch (Exception e)
            {
                // This is the only logging in the class; the exception is formatted into the
                // message as a whole.
                m_log.ErrorFormat("Failed to parse SNMP trap: {0}", e);
                severityCode = SeverityCode.Nothing;
            }

            return severityCode;
        }

        /// <summary>
        /// Scans all details and keeps the last OctetString found under LffPortIfName and the last
        /// Integer32 under LffStatus. A matching OID with a different value type is ignored, so the
        /// out value stays null.
        /// </summary>
        private void GetLffInformation(IEnumerable<OidTuple> details, out string interfaceName, out int? status)
        {
            interfaceName = null;
            status = null;
            foreach (var detail in details)
            {
                if (detail.Oid.Equals(LffPortIfName) && detail.Value is OctetString)
                {
                    interfaceName = detail.Value.ToString();
                }
                else if (detail.Oid.Equals(LffStatus) && detail.Value is SnmpSharpNet.Integer32)
                {
                    status = ((Integer32)detail.Value).Value;
                }
            }
        }

        /// <summary>
        /// Turns the numeric LFF status into text: 1 is "disabled", 2 "unknown", 3 "remote down"
        /// and 4 "remote up", and any other number is printed as is. A missing status shows as
        /// "&lt;unknown&gt;", which keeps it apart from a reported status of 2. For example,
        /// interface p1 with status 4 gives "LFF remote link up, interface: p1, status: remote up".
        /// </summary>
        private string FormatLff(string eventName, IEnumerable<OidTuple> details)
        {
            string port;
            int? status;
            GetLffInformation(details, out port, out status);

            string statusDescription = "<unknown>";
            if (status.HasValue)
            {
                if (status.Value == 1)
                {
                    statusDescription = "disabled";
                }
                else if (status.Value == 2)
                {
                    statusDescription = "unknown";
                }
                else if (status.Value == 3)
                {
                    statusDescription = "remote down";
                }
                else if (status.Value == 4)
                {
                    statusDescription = "remote up";
                }
                else
                {
                    // The invariant culture keeps the formatting of negative values independent of
                    // the machine's locale.
                    statusDescription = status.Value.ToString(CultureInfo.InvariantCulture);
                }
            }

            return $"{eventName}, interface: {port ?? "<unknown>"}, status: {statusDescription}";
        }

        private string FormatLffRemoteLinkUp(IEnumerable<OidTuple> details)
        {
            return FormatLff("LFF remote link up", details);
        }

        private string FormatLffRemoteLinkFail(IEnumerable<OidTuple> details)
        {
            return FormatLff("LFF remote link fail", details);
        }

        /// <summary>
        /// Both entity OIDs are matched as prefixes because an entity index follows them, as in the
        /// ".7.2" example above for index 2. The name must be an OctetString, while the sensor
        /// value is taken with any type and rendered by ToString. For each of the two, the last
        /// match wins.
        /// </summary>
        private void GetEntPhySensorValue(IEnumerable<OidTuple> details, out string name, out string sensorValue)
        {
            name = null;
            sensorValue = null;
            foreach (var detail in details)
            {
                if (detail.Oid.StartsWith(EntPhysicalName) && detail.Value is OctetString)
                {
                    name = detail.Value.ToString();
                }
                else if (detail.Oid.StartsWith(EntPhySensorValue))
                {
                    sensorValue = detail.Value.ToString();
                }
            }
        }

        /// <summary>
        /// FormatDigitalIn, FormatPowerSupply and FormatTemperature build the same "label, sensor:
        /// name, value: reading" text from the entity-sensor varbinds and differ only in the label.
        /// For example: "Temperature high, sensor: S1, value: 71".
        /// </summary>
        private string FormatDigitalIn(string label, IEnumerable<OidTuple> details)
        {
            string name;
            string sensorValue;
            GetEntPhySensorValue(details, out name, out sensorValue);

            return $"{label}, sensor: {name ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatDigitalInHigh(IEnumerable<OidTuple> details)
        {
            return FormatDigitalIn("Digital in high", details);
        }

        private string FormatDigitalInLow(IEnumerable<OidTuple> details)
        {
            return FormatDigitalIn("Digital in low", details);
        }

        /// <summary>
        /// This has the same layout as FormatDigitalIn; only the label passed in differs.
        /// </summary>
        private string FormatPowerSupply(string label, IEnumerable<OidTuple> details)
        {
            string name;
            string sensorValue;
            GetEntPhySensorValue(details, out name, out sensorValue);

            return $"{label}, sensor: {name ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatPowerSupplyHigh(IEnumerable<OidTuple> details)
        {
            return FormatPowerSupply("Power supply high", details);
        }

        private string FormatPowerSupplyLow(IEnumerable<OidTuple> details)
        {
            return FormatPowerSupply("Power supply low", details);
        }

        /// <summary>
        /// This has the same layout as FormatDigitalIn; only the label passed in differs.
        /// </summary>
        private string FormatTemperature(string label, IEnumerable<OidTuple> details)
        {
            string name;
            string sensorValue;
            GetEntPhySensorValue(details, out name, out sensorValue);

            return $"{label}, sensor: {name ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatTemperatureHigh(IEnumerable<OidTuple> details)
        {
            return FormatTemperature("Temperature high", details);
        }

        private string FormatTemperatureLow(IEnumerable<OidTuple> details)
        {
            return FormatTemperature("Temperature low", details);
        }

        /// <summary>
        /// The interface-name OID and the caller's value OID are compared exactly, so only varbinds
        /// with no suffix match. The value may be of any non-null SNMP type and is rendered by its
        /// ToString. For each of the two, the last match wins.
        /// </summary>
        private void GetDdmValue(IEnumerable<OidTuple> details, out string interfaceName, string sensorValueOid, out string sensorValue)
        {
            interfaceName = null;
            sensorValue = null;
            foreach (var detail in details)
            {
                if (detail.Oid.Equals(SfpDdmPortIfName) && detail.Value is OctetString)
                {
                    interfaceName = detail.Value.ToString();
                }
                else if (detail.Oid.Equals(sensorValueOid) && detail.Value != null)
                {
                    sensorValue = detail.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Each DDM quantity differs only in the value OID passed to GetDdmValue and the label. All
        /// of them produce "label, interface: name, value: reading", with "&lt;unknown&gt;" for
        /// anything missing.
        /// </summary>
        private string FormatDdmBiasCurrent(string label, IEnumerable<OidTuple> details)
        {
            string interfaceName;
            string sensorValue;
            GetDdmValue(details, out interfaceName, "1.3.6.1.4.1.16177.2.1.2.2.1.1.5", out sensorValue);

            return $"{label}, interface: {interfaceName ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatDdmBiasCurrentHigh(IEnumerable<OidTuple> details)
        {
            return FormatDdmBiasCurrent("DDM bias current high", details);
        }

        private string FormatDdmBiasCurrentLow(IEnumerable<OidTuple> details)
        {
            return FormatDdmBiasCurrent("DDM bias current low", details);
        }

        private string FormatDdmRxPower(string label, IEnumerable<OidTuple> details)
        {
            string interfaceName;
            string sensorValue;
            // The OIDs for RX and TX power differ only in their last component (7 here, 6 for TX),
            // so swapping them would silently mislabel values.
            GetDdmValue(details, out interfaceName, "1.3.6.1.4.1.16177.2.1.2.2.1.1.7", out sensorValue);

            return $"{label}, interface: {interfaceName ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatDdmRxPowerHigh(IEnumerable<OidTuple> details)
        {
            return FormatDdmRxPower("DDM RX power high", details);
        }

        private string FormatDdmRxPowerLow(IEnumerable<OidTuple> details)
        {
            return FormatDdmRxPower("DDM RX power low", details);
        }

        private string FormatDdmTxPower(string label, IEnumerable<OidTuple> details)
        {
            string interfaceName;
            string sensorValue;
            GetDdmValue(details, out interfaceName, "1.3.6.1.4.1.16177.2.1.2.2.1.1.6", out sensorValue);

            return $"{label}, interface: {interfaceName ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatDdmTxPowerHigh(IEnumerable<OidTuple> details)
        {
            return FormatDdmTxPower("DDM TX power high", details);
        }

        private string FormatDdmTxPowerLow(IEnumerable<OidTuple> details)
        {
            return FormatDdmTxPower("DDM TX power low", details);
        }

        private string FormatDdmTemperature(string label, IEnumerable<OidTuple> details)
        {
            string interfaceName;
            string sensorValue;
            GetDdmValue(details, out interfaceName, "1.3.6.1.4.1.16177.2.1.2.2.1.1.4", out sensorValue);

            return $"{label}, interface: {interfaceName ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatDdmTemperatureHigh(IEnumerable<OidTuple> details)
        {
            return FormatDdmTemperature("DDM temperature high", details);
        }

        private string FormatDdmTemperatureLow(IEnumerable<OidTuple> details)
        {
            return FormatDdmTemperature("DDM temperature low", details);
        }

        private string FormatDdmVoltage(string label, IEnumerable<OidTuple> details)
        {
            string interfaceName;
            string sensorValue;
            GetDdmValue(details, out interfaceName, "1.3.6.1.4.1.16177.2.1.2.2.1.1.3", out sensorValue);

            return $"{label}, interface: {interfaceName ?? "<unknown>"}, value: {sensorValue ?? "<unknown>"}";
        }

        private string FormatDdmVoltageHigh(IEnumerable<OidTuple> details)
        {
            return FormatDdmVoltage("DDM voltage high", details);
        }

        private string FormatDdmVoltageLow(IEnumerable<OidTuple> details)
        {
            return FormatDdmVoltage("DDM voltage low", details);
        }

        /// <summary>
        /// The threshold goes inside the parentheses and the current reading after the colon. For
        /// example, threshold 6 and reading 4 give "SNR margin (6) crossed, current value: 4".
        /// </summary>
        private string FormatSnrMarginCrossed(IEnumerable<OidTuple> details)
        {
            string sensorValue;
            string threshold;
            GetSnrValue(details, out threshold, out sensorValue);

            return $"SNR margin ({threshold ?? "<unknown>"}) crossed, current value: {sensorValue ?? "<unknown>"}";
        }

        /// <summary>
        /// The threshold out parameter comes before value. Both are strings, so a call that swaps
        /// them still compiles. Each varbind is tested against both prefixes, and for each output
        /// the last non-null match wins.
        /// </summary>
        private void GetSnrValue(IEnumerable<OidTuple> details, out string threshold, out string value)
        {
            value = null;
            threshold = null;
            foreach (var detail in details)
            {
                if (detail.Oid.StartsWith(SnrCurrentValue) && detail.Value != null)
                {
                    value = detail.Value.ToString();
                }
                if (detail.Oid.StartsWith(SnrThresholdValue) && detail.Value != null)
                {
                    threshold = detail.Value.ToString();
                }
            }
        }

        /// <summary>
        /// gets all vendor ports coming from the IFMIB trap
        /// The OIDs 1.3.6.1.2.1.2.2.1.8 within the IFMIB is used for both: Link-up and Link-down trap OIDs
        /// </summary>
        /// <param name="network"></param>
        /// <param name="address"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        private string MapPortDescriptionFromLinkUpDownTrap(INetwork network, IPAddress address, IEnumerable<OidTuple> details)
        {
            // get node from trap ip
            var matchingNode = network.Nodes.OfType<IDeviceNode>().FirstOrDefault(d => d.IPAddress != null && d.IPAddress.Equals(address));
            // The node is looked up again by IP with the same rule the trap handler uses, so it is
            // found for any trap that the handler kept.
            if (matchingNode != null)
            {
                // collect all ports from IFMIB trap
                foreach (var detail in details)
                {
                    // correct Link-up / Link-down OID
                    if (detail.Oid.StartsWith("1.3.6.1.2.1.2.2.1.8"))
                    {
                        // The interface index is the last dotted component of the varbind OID; for
                        // example, "1.3.6.1.2.1.2.2.1.8.5" gives 5.
                        int interfaceIndex = Int32.Parse(detail.Oid.Split('.').Last());

                        // Only IVendorPort ports are considered. The first port with that index
                        // supplies the name, and the first varbind whose index matches any port
                        // decides the result.
                        var matchingPort = matchingNode.Ports.OfType<IVendorPort>().FirstOrDefault(p => p.InterfaceIndex == interfaceIndex);
                        if (matchingPort != null)
                        {
                            return matchingPort.Name.ToString();
                        }
                    }
                }
            }
            // An empty string rather than null lets the callers test Length directly.
            return "";
        }

        private string FormatAddressConflict(bool isConflict, VbCollection collection)
        {
            // The first varbind whose OID starts with the conflict root is taken as the status.
            // The interface, MAC and IP OIDs below share that root, so the order of varbinds in
            // the trap decides which value is read here.
            AsnType status = collection.FirstOrDefault(vb => vb.Oid.ToString().StartsWith(s_addressConflictStatus.ToString()))?.Value;

            // A cleared conflict lists no addresses; for example, status 1 gives "IP conflict
            // cleared.".
            if (!isConflict)
            {
                return $"{FormatAddressConflictStatus(status)} conflict cleared.";
            }
            else
            {
                return $"{FormatAddressConflictStatus(status)} conflict detected: {FormatConflict(collection)}";
            }
        }

        /// <summary>
        /// Each part gets a ", " prefix only when text already comes before it. With a name and an
        /// IP but no MAC, the result is "Interface = n, IP = a". With none of the three, the result
        /// is empty and the detected label ends right after the colon.
        /// </summary>
        private string FormatConflict(VbCollection collection)
        {
            AsnType ifName = collection.FirstOrDefault(vb => vb.Oid.ToString().StartsWith(s_addressConflictIfName.ToString()))?.Value;
            AsnType ifMac = collection.FirstOrDefault(vb => vb.Oid.ToString().StartsWith(s_addressConflictIfMac.ToString()))?.Value;
            AsnType ifIP = collection.FirstOrDefault(vb => vb.Oid.ToString().StartsWith(s_addressConflictIfIP.ToString()))?.Value;

            var builder = new StringBuilder();
            if (ifName != null)
            {
                builder.AppendFormat("{0}Interface = {1}", builder.Length > 0 ? ", " : "", ifName);
            }
            if (ifMac != null)
            {
                builder.AppendFormat("{0}MAC = {1}", builder.Length > 0 ? ", " : "", ifMac);
            }
            if (ifIP != null)
            {
                builder.AppendFormat("{0}IP = {1}", builder.Length > 0 ? ", " : "", ifIP);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only an Integer32 is decoded: 0 is "No", 1 "IP", 2 "MAC" and 3 "MAC &amp; IP". Any other
        /// integer, any other type, or null from a missing varbind gives "Unknown". For example,
        /// status 3 produces "MAC &amp; IP conflict detected: ...".
        /// </summary>
        private string FormatAddressConflictStatus(AsnType value)
        {
            var intValue = value as Integer32;
            if(intValue == null)
            {
                return "Unknown";
            }

            switch (intValue.Value)
            {
                case 0:
                    {
                        return "No";
                    }
                case 1:
                    {
                        return "IP";
                    }
                case 2:
                    {
                        return "MAC";
                    }
                case 3:
                    {
                        return "MAC & IP";
                    }
                default:
                    {
                        return "Unknown";
                    }
            }
        }

        /// <summary>
        /// Severity per trap id. Informational ids such as digital input and SNR are set explicitly
        /// to Nothing, and ids absent from this table also fall back to Nothing in MakeSeverityCode.
        /// </summary>
        private static readonly IDictionary<TrapId, SeverityCode> s_trapIdToSeverityCodes = new Dictionary<TrapId, SeverityCode> {
            { TrapId.LinkUp, SeverityCode.Good },
            { TrapId.LinkDown, SeverityCode.Warning },
            { TrapId.FrntRingUp, SeverityCode.Good },
            { TrapId.FrntRingDown, SeverityCode.Warning },
            { TrapId.LffRemoteLinkUp, SeverityCode.Good },
            { TrapId.LffRemoteLinkFail, SeverityCode.Warning },
            { TrapId.SummaryStatusOk, SeverityCode.Good },
            { TrapId.SummaryStatusWarning, SeverityCode.Warning },
            { TrapId.DigitalInLow, SeverityCode.Nothing },
            { TrapId.DigitalInHigh, SeverityCode.Nothing },
            { TrapId.PowerSupplyHigh, SeverityCode.Warning },
            { TrapId.PowerSupplyLow, SeverityCode.Warning },
            { TrapId.TemperatureHigh, SeverityCode.Warning },
            { TrapId.TemperatureLow, SeverityCode.Warning },
            { TrapId.DdmBiasCurrentHigh, SeverityCode.Warning },
            { TrapId.DdmBiasCurrentLow, SeverityCode.Warning },
            { TrapId.DdmRxPowerHigh, SeverityCode.Warning },
            { TrapId.DdmRxPowerLow, SeverityCode.Warning },
            { TrapId.DdmTemperatureHigh, SeverityCode.Warning },
            { TrapId.DdmTemperatureLow, SeverityCode.Warning },
            { TrapId.DdmTxPowerHigh, SeverityCode.Warning },
            { TrapId.DdmTxPowerLow, SeverityCode.Warning },
            { TrapId.DdmVoltageHigh, SeverityCode.Warning },
            { TrapId.DdmVoltageLow, SeverityCode.Warning },
            { TrapId.SnrMarginCrossed, SeverityCode.Nothing },
            { TrapId.AddressConflictCleared, SeverityCode.Good },
            { TrapId.AddressConflictDetected, SeverityCode.Warning },
            { TrapId.Unknown, SeverityCode.Nothing }
        };

        // OID root of the address conflict information published by devices
        private static readonly Oid s_addressConflictStatus = new Oid("1.3.6.1.4.1.16177.2.1.4.1.4.2");
        /// <summary>
        /// FormatConflict matches these three OIDs as string prefixes, so any instance suffix after
        /// them is accepted.
        /// </summary>
        private static readonly Oid s_addressConflictIfName = new Oid("1.3.6.1.4.1.16177.2.1.4.1.4.2.1.3");
        private static readonly Oid s_addressConflictIfMac = new Oid("1.3.6.1.4.1.16177.2.1.4.1.4.2.1.5");
        private static readonly Oid s_addressConflictIfIP = new Oid("1.3.6.1.4.1.16177.2.1.4.1.4.2.1.6");

        /// <summary>
        /// Runs the query over the live list while holding the lock, with entries oldest first. The
        /// query has to finish reading inside the call, because a lazy result, such as a LINQ
        /// sequence that has not been enumerated yet, would be read after the lock is released
        /// while the trap handler may be changing the list.
        /// </summary>
        public T LockedQuery<T>(Func<IEnumerable<TrapEntry>, T> query)
        {
            lock (m_database)
            {
                return query(m_database);
            }
        }

        /// <summary>
        /// Raised once for each stored entry, after the entry has joined the list; traps that are
        /// dropped never raise it.
        /// </summary>
        public event Action<TrapEntry> TrapAdded;
    }

    /// <summary>
    /// One record is built for each kept trap. Hostname and Location are copied from the matching
    /// node when the trap is received, so later changes to the node do not change entries already
    /// stored.
    /// </summary>
    public class TrapEntry
    {
        public DateTime TimestampUtc { get; set; }

        public IPAddress DeviceAddress { get; set; }

        public string Hostname { get; set; }

        public string Location { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Holds every varbind of the trap, not only the ones the label used.
        /// </summary>
        public List<OidTuple> Details { get; set; }

        public SeverityCode Severity { get; set; }
    }
}
