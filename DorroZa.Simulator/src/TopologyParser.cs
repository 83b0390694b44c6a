/*
 * Builds a simulated network Topology from an XML document, read from a file path or from a
 * string, by walking the root's DorroZaHost, Devices and PhysicalNetwork elements in that order.
 * Within each device the ports are parsed first, because VLANs, aggregate ports, FRNT settings and
 * connections look up port ids in the parsed port list, and VLANs look up interface names the same
 * way. Parent links on ports, interfaces and host interfaces are set only after the owning object
 * has been built. Optional attributes fall back to fixed defaults, while a missing required
 * attribute or element surfaces as a NullReferenceException when its Value is read. Duplicate
 * names, ids, addresses and MACs are rejected by one shared counting check that throws
 * ApplicationException listing every repeated value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.CPU;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator
{
    /// <summary>
    /// The only instance state is the vendor passed to the constructor. Each call to Parse or
    /// ParseXml builds a new set of model objects from its own document.
    /// </summary>
    public class TopologyParser : ITopologyParser
    {
        #region Constructors
        /// <summary>
        /// The vendor is required because ParseDevice asks it whether each device model belongs to
        /// the vendor, and that answer decides how port descriptions are turned into port names.
        /// </summary>
        public TopologyParser(VendorBranding.IVendor vendor)
        {
            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }
            m_vendor = vendor;
        }
        #endregion

        #region ITopologyParser implementation
        /// <summary>
        /// XDocument.Load reads and parses the file before any topology rule is checked, so I/O and
        /// malformed-XML errors come from XDocument itself.
        /// </summary>
        public Topology Parse(string path)
        {
            return Parse(XDocument.Load(path));
        }

        /// <summary>
        /// Same path as Parse, but the document comes from an in-memory string through
        /// XDocument.Parse.
        /// </summary>
        public Topology ParseXml(string xml)
        {
            return Parse(XDocument.Parse(xml));
        }
        #endregion

        #region Parsing
        /// <summary>
        /// The host and all devices must exist before the physical network is parsed, because
        /// connections look up devices by Id and host interfaces by Name.
        /// </summary>
        private Topology Parse(XDocument document)
        {
            var dorroZaHost = ParseDorroZaHost(document.Root.Element(XName.Get("DorroZaHost")));
            var devices = document.Root
                .Element(XName.Get("Devices"))
                .Elements(XName.Get("Device"))
                .Select(ParseDevice)
                .ToList();

            // MACs from host interfaces and device base MACs share one namespace. For example, a
            // host interface and a device that both use the same MAC fail here, even though each
            // passed its own narrower check.
            VerifyUniqueSet(
                dorroZaHost.Interfaces.Select(@if => @if.Mac)
                    .Concat(devices.Select(dev => dev.BaseMac)),
                "MAC Address"
            );

            // Because device ids are unique after this check, the Single lookups by device Id in
            // ParseConnections and ParseDorroZaConnections can match at most one device. A missing
            // id still makes them throw.
            VerifyUniqueSet(
                devices.Select(d => d.Id),
                "Device Id"
            );

            // ParsePhysicalNetwork runs last, after both uniqueness checks, so connections only
            // ever resolve against a validated device list.
            return new Topology(
                dorroZaHost,
                devices,
                ParsePhysicalNetwork(document.Root.Element(XName.Get("PhysicalNetwork")), devices, dorroZaHost)
            );
        }

        /// <summary>
        /// Interfaces, Interfaces/Interface and each interface's attributes are all required. An
        /// empty Interfaces element produces a host with no interfaces, and that passes all three
        /// checks.
        /// </summary>
        private static DorroZaHost ParseDorroZaHost(XElement dorroZaHostElement)
        {
            var interfaces = dorroZaHostElement.Element(XName.Get("Interfaces"))
                .Elements(XName.Get("Interface"))
                .Select(ParseHostInterface)
                .ToList();

            VerifyUniqueSet(
                interfaces.Select(@if => @if.Name),
                "DorroZa Host Interface Name"
            );
            VerifyUniqueSet(
                interfaces.Select(@if => @if.Address),
                "DorroZa IP Address"
            );
            VerifyUniqueSet(
                interfaces.Select(@if => @if.Mac),
                "DorroZa MAC Address"
            );

            // The host is constructed from the finished interface list first, and only then is
            // each interface pointed back at it, which closes the two-way link.
            var host = new DorroZaHost(interfaces);
            foreach (var @if in interfaces)
            {
                @if.DorroZaHost = host;
            }

            return host;
        }

        /// <summary>
        /// Name, Address and Mac are all required. Address goes through CidrAddress and Mac through
        /// MacAddress, so any format errors come from those constructors.
        /// </summary>
        private static HostInterface ParseHostInterface(XElement interfaceElement)
        {
            return new HostInterface(
                name: interfaceElement.Attribute(XName.Get("Name")).Value,
                address: new CidrAddress(interfaceElement.Attribute(XName.Get("Address")).Value),
                mac: new MacAddress(interfaceElement.Attribute(XName.Get("Mac")).Value)
            );
        }

        /// <summary>
        /// Ports are parsed first, then interfaces, then the VLANs, aggregate ports and FRNT data
        /// that refer to them by id or name. The Device is built last, and the ports and interfaces
        /// are then linked back to it.
        /// </summary>
        private Device ParseDevice(XElement deviceElement)
        {
            var id = deviceElement.Attribute(XName.Get("Id")).Value;
            var family = deviceElement.Attribute(XName.Get("Family")).Value;
            var model = deviceElement.Attribute(XName.Get("Model")).Value;

            // Decides per device whether port descriptions go through the vendor port-name parser
            // or become generic names, as shown in ParsePortName.
            var isVendorDevice = m_vendor.Devices.IsVendorDevice(model);
            var hostname = deviceElement.Attribute(XName.Get("Hostname")).Value;
            var location = deviceElement.Attribute(XName.Get("Location")).Value;
            // The firmware version is passed on to port and aggregate-port name parsing, so the
            // same description can produce different names on different versions.
            var firmwareVersion = Common.Version.Parse(deviceElement.Attribute(XName.Get("Firmware")).Value);
            var defaultGateway = deviceElement.Attribute(XName.Get("DefaultGateway")) == null
                ? null
                : deviceElement.Attribute(XName.Get("DefaultGateway")).Value;
            var baseMac = new MacAddress(deviceElement.Attribute(XName.Get("BaseMac")).Value);

            // This list must be complete before VLANs, aggregate ports and FRNT are parsed, since
            // all three resolve PortId/Id/PortRef values against it with Single.
            var ports = deviceElement.Element(XName.Get("Ports"))
                .Elements(XName.Get("Port"))
                .Select(p => ParsePort(p, firmwareVersion, isVendorDevice))
                .ToList();

            var interfaces = deviceElement.Element(XName.Get("Interfaces"))
                .Elements(XName.Get("Interface"))
                .Select(ParseDeviceInterface)
                .ToList();

            // VLANs receive both the ports and the interfaces, because a VLAN may name an
            // interface and list per-port configurations.
            var vlans = deviceElement.Element(XName.Get("Vlans"))
                .Elements(XName.Get("Vlan"))
                .Select(el => ParseVlan(el, ports, interfaces))
                .ToList();

            var serialNumber = deviceElement.Attribute(XName.Get("SerialNumber")) == null
                ? ""
                : deviceElement.Attribute(XName.Get("SerialNumber")).Value;

            var snmp = ParseSnmpSettings(deviceElement.Element(XName.Get("Snmp")));
            var cpuLimit = ParseCpuLimit(deviceElement.Element(XName.Get("CpuLimit")));
            // An absent AggregatePorts element yields an empty list, so the loop that adds
            // aggregates to the device is safe to run on every device.
            var aggregatePorts = ParseAggregatePorts(deviceElement.Element(XName.Get("AggregatePorts")), ports, firmwareVersion);
            var shdsl = ParseDeviceShdsl(deviceElement.Element(XName.Get("Shdsl")));

            var rstp = ParseDeviceRstp(deviceElement.Element(XName.Get("Rstp")));

            // These checks run after VLANs, aggregate ports and FRNT are parsed. A reference to a
            // duplicated port id therefore fails earlier, inside Single, with
            // InvalidOperationException rather than the ApplicationException raised here.
            VerifyUniqueSet(
                interfaces.Select(@if => @if.Name),
                "Device Interface Name"
            );

            VerifyUniqueSet(
                interfaces.Select(@if => @if.Address),
                "Device IP Address"
            );

            VerifyUniqueSet(
                ports.Select(p => p.Id),
                "Device Port Id"
            );

            VerifyUniqueSet(
                ports.Select(p => p.LldpPortId),
                "Device LLDP Port Id"
            );

            VerifyUniqueSet(
                vlans.Select(vlan => vlan.Vid),
                "VLAN Vid"
            );

            // Fills in device-level defaults from port data. Any DSL port forces both a port SHDSL
            // configuration and a device SHDSL configuration to exist. Any port with RSTP settings
            // forces a device RSTP object, even when the device has no Rstp element.
            foreach (var port in ports)
            {
                if (port.Type == PortType.Dsl)
                {
                    if (port.Shdsl == null)
                    {
                        port.Shdsl = new ShdslPortConfiguration();
                    }

                    if (shdsl == null)
                    {
                        shdsl = new ShdslDeviceConfiguration();
                    }
                }
                else
                {
                    // Only DSL ports may carry an Shdsl element. On any other port type it stops
                    // parsing of the whole topology.
                    if (port.Shdsl != null)
                    {
                        throw new ApplicationException($"Device {id}, port {port.PortName} cannot have an SHDSL configuration.");
                    }
                }

                if (port.Rstp != null && rstp == null)
                {
                    rstp = new Rstp();
                }
            }

            // FRNT is parsed inline here because it needs only the finished port list.
            // DefaultGateway stays null when absent, and otherwise IPAddress.Parse must accept it.
            var device = new Device(
                id,
                family,
                model,
                hostname,
                location,
                firmwareVersion,
                baseMac,
                ports,
                ParseFrnt(deviceElement.Element(XName.Get("Frnt")), ports),
                defaultGateway == null ? null : IPAddress.Parse(defaultGateway),
                serialNumber,
                vlans
            ) {
                // AdminPassword falls back to a fixed default when the attribute is absent. Snmp
                // and CpuLimit are never null here, because their parsers return default objects.
                Snmp = snmp,
                AdminPassword = deviceElement.Attribute(XName.Get("AdminPassword"))?.Value ?? "velnotix",
                CpuLimit = cpuLimit,
                Shdsl = shdsl,
                Rstp = rstp
            };

            // Aggregates are added after construction because the Device exposes AggregatePorts as
            // a collection to fill, rather than taking it as a constructor argument.
            foreach(var agp in aggregatePorts)
            {
                device.AggregatePorts.Add(agp);
            }

            // These back-links are set only once the Device exists. Code that reads port.Device or
            // @if.Device during parsing would see no device yet.
            foreach (var port in ports)
            {
                port.Device = device;
            }

            foreach (var @if in interfaces)
            {
                @if.Device = device;
            }

            return device;
        }

        /// <summary>
        /// Returns null when there is no Rstp element, so ParseDevice can still create a default
        /// when a port needs one. BridgePriority defaults to 8 when the attribute is missing.
        /// </summary>
        private static Rstp ParseDeviceRstp(XElement rstpElement)
        {
            if (rstpElement == null)
            {
                return null;
            }

            return new Rstp() {
                BridgePriority = int.Parse(rstpElement.Attribute(XName.Get("BridgePriority"))?.Value ?? "8")
            };
        }

        /// <summary>
        /// Returns null when absent, so ParseDevice can tell "not configured" apart from
        /// "configured with defaults" when it decides whether DSL ports force a device
        /// configuration.
        /// </summary>
        private static ShdslDeviceConfiguration ParseDeviceShdsl(XElement deviceShdslElement)
        {
            if (deviceShdslElement == null)
            {
                return null;
            }

            var shdsl = new ShdslDeviceConfiguration();
            // Paf is three-valued: absent stays null, while "true" or "false" are parsed by
            // bool.Parse. Any other text throws FormatException.
            shdsl.Paf = deviceShdslElement.Attribute(XName.Get("Paf")) != null ?
                bool.Parse(deviceShdslElement.Attribute(XName.Get("Paf")).Value) :
                (bool?)null;

            shdsl.IsTurboCapable = bool.Parse(deviceShdslElement.Attribute(XName.Get("IsTurboCapable"))?.Value ?? "true");

            return shdsl;
        }

        /// <summary>
        /// Aggregate members are found in the device's already parsed port list, so this must run
        /// after ParsePort for every port.
        /// </summary>
        private static IList<AggregatePort> ParseAggregatePorts(XElement aggregatePortsElement, IList<Port> ports, Common.Version osVersion)
        {
            if (aggregatePortsElement == null)
            {
                return new List<AggregatePort>();
            }

            return aggregatePortsElement.Elements(XName.Get("Port"))
                .Select(el => ParseAggregatePort(el, ports, osVersion))
                .ToList();
        }

        private static AggregatePort ParseAggregatePort(XElement portElement, IList<Port> ports, Common.Version osVersion)
        {
            // The name always goes through the vendor port-name parser with type Aggregate,
            // whatever ParseDevice decided for the device's own ports.
            var name = Common.PortNameParser.ParseSingleTaldeVikPort(portElement.Attribute(XName.Get("Name")).Value, PortType.Aggregate, osVersion);
            var aggregatePort = new AggregatePort(name);

            foreach (var portRefElement in portElement.Elements(XName.Get("PortRef")))
            {
                // Each PortRef Id must match exactly one device port. A missing or repeated id
                // makes Single throw InvalidOperationException.
                aggregatePort.AddPort(ports.Single(p => p.Id == int.Parse(portRefElement.Attribute(XName.Get("Id")).Value)));
            }

            return aggregatePort;
        }

        private static CpuLimit ParseCpuLimit(XElement cpuLimitElement)
        {
            if (cpuLimitElement == null)
            {
                // With no <CpuLimit> element the mode is Disabled. An element without a Mode attribute
                // instead means Auto, so the two absences differ.
                return new CpuLimit() { Mode = CpuLimitMode.Disabled };
            }

            // Mode is matched case-sensitively against CpuLimitMode names, because Enum.Parse is
            // called without ignoreCase. An unknown name throws ArgumentException.
            var cpuLimit = new CpuLimit() {
                Mode = (CpuLimitMode)Enum.Parse(typeof(CpuLimitMode), cpuLimitElement.Attribute(XName.Get("Mode"))?.Value ?? "Auto")
            };

            // Speed is required only in Manual mode, and the unit defaults to frames per second.
            // In other modes Speed and Unit are never read.
            if (cpuLimit.Mode == CpuLimitMode.Manual)
            {
                // uint.Parse rejects negative numbers with OverflowException and non-numeric text
                // with FormatException. Unit, like Mode, is matched case-sensitively.
                cpuLimit.Speed = uint.Parse(cpuLimitElement.Attribute(XName.Get("Speed")).Value);
                cpuLimit.Unit = (CpuSpeedLimitUnit)Enum.Parse(typeof(CpuSpeedLimitUnit), cpuLimitElement.Attribute(XName.Get("Unit"))?.Value ?? "FramesPerSecond");
            }

            return cpuLimit;
        }

        /// <summary>
        /// With no Snmp element a default Snmp object is returned, not null. Within an element, the
        /// community strings default to empty and each trap host stays null unless its attribute
        /// parses as an IP address.
        /// </summary>
        private static Snmp ParseSnmpSettings(XElement snmpElement)
        {
            if (snmpElement == null)
            {
                return new Snmp();
            }

            return new Snmp()
            {

                ReadOnlyCommunity = snmpElement.Attribute(XName.Get("ReadCommunity"))?.Value ?? "",
                ReadWriteCommunity = snmpElement.Attribute(XName.Get("ReadWriteCommunity"))?.Value ?? "",
                TrapCommunity = snmpElement.Attribute(XName.Get("TrapCommunity"))?.Value ?? "",
                TrapHost1 = (snmpElement.Attribute(XName.Get("TrapHost1")) != null)
                    ? IPAddress.Parse(snmpElement.Attribute(XName.Get("TrapHost1")).Value)
                    : null,
                TrapHost2 = (snmpElement.Attribute(XName.Get("TrapHost2")) != null)
                    ? IPAddress.Parse(snmpElement.Attribute(XName.Get("TrapHost2")).Value)
                    : null,
                TrapHost3 = (snmpElement.Attribute(XName.Get("TrapHost3")) != null)
                    ? IPAddress.Parse(snmpElement.Attribute(XName.Get("TrapHost3")).Value)
                    : null,
            };
        }

        /// <summary>
        /// Returns null when there is no Frnt element. Mode is required. PortM and PortN are
        /// optional, and when present they must match exactly one port id.
        /// </summary>
        private static Frnt ParseFrnt(XElement frntElement, IList<Port> devicePorts)
        {
            if (frntElement == null)
            {
                return null;
            }

            return new Frnt(
                (FrntMode)Enum.Parse(typeof(FrntMode), frntElement.Attribute(XName.Get("Mode")).Value),
                (frntElement.Attribute(XName.Get("PortM")) != null ?
                    devicePorts.Single(p => p.Id == int.Parse(frntElement.Attribute(XName.Get("PortM")).Value)) :
                    null),
                (frntElement.Attribute(XName.Get("PortN")) != null ?
                    devicePorts.Single(p => p.Id == int.Parse(frntElement.Attribute(XName.Get("PortN")).Value)) :
                    null)
            ) {
                // Each RiCoUplink element becomes one uplink. An Frnt element with no such
                // children gives an empty list rather than null.
                RiCoUplinks = frntElement.Elements(XName.Get("RiCoUplink"))
                    .Select(e => ParseRiCoUplink(e, devicePorts))
                    .ToList()
                
            };
        }

        /// <summary>
        /// Both Port and Priority are required. Port must match exactly one device port id, and
        /// Priority must be an integer.
        /// </summary>
        private static RiCoUplink ParseRiCoUplink(XElement uplinkElement, IList<Port> devicePorts)
        {
            return new RiCoUplink(
                devicePorts.Single(p => p.Id == int.Parse(uplinkElement.Attribute(XName.Get("Port")).Value)),
                int.Parse(uplinkElement.Attribute(XName.Get("Priority")).Value)
            );
        }

        /// <summary>
        /// Name and Address are required. Every service flag defaults to enabled except telnet,
        /// which defaults to disabled. For example, an interface with only Name and Address gets
        /// HTTP, HTTPS, SSH, IP config and SNMP on, and telnet off.
        /// </summary>
        private static DeviceInterface ParseDeviceInterface(XElement interfaceElement)
        {
            return new DeviceInterface(
                name: interfaceElement.Attribute(XName.Get("Name")).Value,
                address: new CidrAddress(interfaceElement.Attribute(XName.Get("Address")).Value)
            ) {
                IsHttpEnabled = bool.Parse(interfaceElement.Attribute(XName.Get("IsHttpEnabled"))?.Value ?? "true"),
                IsHttpsEnabled = bool.Parse(interfaceElement.Attribute(XName.Get("IsHttpsEnabled"))?.Value ?? "true"),
                IsSshEnabled = bool.Parse(interfaceElement.Attribute(XName.Get("IsSshEnabled"))?.Value ?? "true"),
                IsIpConfigEnabled = bool.Parse(interfaceElement.Attribute(XName.Get("IsIpConfigEnabled"))?.Value ?? "true"),
                IsTelnetEnabled = bool.Parse(interfaceElement.Attribute(XName.Get("IsTelnetEnabled"))?.Value ?? "false"),
                IsSnmpEnabled = bool.Parse(interfaceElement.Attribute(XName.Get("IsSnmpEnabled"))?.Value ?? "true"),
                OspfSettings = ParseOspfSettings(interfaceElement.Element(XName.Get("OspfSettings"))),
                RipSettings = ParseRipSettings(interfaceElement.Element(XName.Get("RipSettings")))
            };
        }

        /// <summary>
        /// Returns null both when the OspfSettings element is absent and when it has no
        /// RouterAuthentication child. The null-conditional call lets an absent element pass
        /// straight through.
        /// </summary>
        private static OspfSettings ParseOspfSettings(XElement element)
        {
            var routerAuthentication = ParseRouterAuthentication(element?.Element(XName.Get("RouterAuthentication")));
            if (routerAuthentication == null)
            {
                return null;
            }

            return new OspfSettings() {
                RouterAuthentication = routerAuthentication
            };
        }

        /// <summary>
        /// Follows the same rule as ParseOspfSettings. Settings exist only when a
        /// RouterAuthentication child is present.
        /// </summary>
        private static RipSettings ParseRipSettings(XElement element)
        {
            var routerAuthentication = ParseRouterAuthentication(element?.Element(XName.Get("RouterAuthentication")));
            if (routerAuthentication == null)
            {
                return null;
            }

            return new RipSettings() {
                RouterAuthentication = routerAuthentication
            };
        }

        /// <summary>
        /// Type is required and is matched without regard to case, so "MD5" and "md5" both select
        /// the MD5 variant. Any other value throws ApplicationException naming it.
        /// </summary>
        private static RouterAuthentication ParseRouterAuthentication(XElement routerAuthenticationElement)
        {
            if (routerAuthenticationElement == null)
            {
                return null;
            }

            var type = routerAuthenticationElement.Attribute(XName.Get("Type")).Value;
            switch (type.ToLower())
            {
                case "none":
                    return new NoRouterAthentication();

                case "md5":
                    // KeyId goes through byte.Parse, so only 0 to 255 are accepted. A larger value
                    // throws OverflowException, and a missing KeyId or Key throws
                    // NullReferenceException.
                    return new Md5RouterAuthentication() {
                        KeyId = byte.Parse(routerAuthenticationElement.Attribute(XName.Get("KeyId")).Value),
                        Key = routerAuthenticationElement.Attribute(XName.Get("Key")).Value,
                    };

                case "plaintext":
                    return new PlainTextRouterAuthentication() {
                        Secret = routerAuthenticationElement.Attribute(XName.Get("Secret")).Value
                    };

                default:
                    throw new ApplicationException(string.Format("Unknown router authentication type: {0}", type));
            }
        }

        /// <summary>
        /// The value is split at its first colon. For example, "abc:d:e" gives type "abc" and value
        /// "d:e". The type must name an LldpPortIdType member, in any case, or Enum.Parse throws
        /// ArgumentException.
        /// </summary>
        private static LldpPortId ParsePortLldpId(string value)
        {
            var match = s_lldpPortIdAttribute.Match(value);

            // Text with no colon, or with nothing before the first colon, does not match the
            // pattern.
            if (!match.Success)
            {
                throw new ApplicationException(string.Format("Invalid port LLDP id: {0}", value));
            }

            return new LldpPortId(
                (LldpPortIdType)Enum.Parse(typeof(LldpPortIdType), match.Groups["type"].Value, ignoreCase: true),
                match.Groups["value"].Value
            );
        }

        /// <summary>
        /// The port type is read here and again in ParsePortName. Both calls ignore case and
        /// default to Ethernet, so they always agree.
        /// </summary>
        private static Port ParsePort(XElement portElement, Common.Version osVersion, bool isVendorDevice)
        {
            // A Mac attribute takes precedence over LldpId. When both are absent, reading LldpId's
            // Value throws NullReferenceException.
            var lldpPortId = portElement.Attribute(XName.Get("Mac")) != null
                ? LldpPortId.MacAddress(portElement.Attribute(XName.Get("Mac")).Value)
                : ParsePortLldpId(portElement.Attribute(XName.Get("LldpId")).Value);

            return new Port(
                id: int.Parse(portElement.Attribute(XName.Get("Id")).Value),
                lldpPortId: lldpPortId,
                portName: ParsePortName(portElement, osVersion, isVendorDevice),
                type: portElement.Attribute(XName.Get("Type")) == null
                    ? PortType.Ethernet
                    : ParsePortType(portElement.Attribute(XName.Get("Type")).Value)
            ) {
                // Speed is kept as raw text and defaults to "auto". The limit, SHDSL and RSTP
                // sub-elements are each null when absent.
                Speed = portElement.Attribute(XName.Get("Speed"))?.Value ?? "auto",
                EgressLimit = ParseEgressLimit(portElement.Element(XName.Get("EgressLimit"))),
                IngressLimit = ParseIngressLimit(portElement.Element(XName.Get("IngressLimit"))),
                Shdsl = ParsePortShdsl(portElement.Element(XName.Get("Shdsl"))),
                Rstp = ParsePortRstp(portElement.Element(XName.Get("Rstp")))
            };
        }

        /// <summary>
        /// Returns null without an Rstp element. AdminEdge defaults to false. A non-null result
        /// here makes ParseDevice create a device-level Rstp.
        /// </summary>
        private static RstpPortConfiguration ParsePortRstp(XElement rstpElement)
        {
            if (rstpElement == null)
            {
                return null;
            }

            return new RstpPortConfiguration() {
                AdminEdge = bool.Parse(rstpElement.Attribute(XName.Get("AdminEdge"))?.Value ?? "false")
            };
        }

        /// <summary>
        /// Returns null when absent, so ParseDevice can add a default on DSL ports and reject the
        /// element on other port types. GhsThreshold and the flags have defaults, and Co is
        /// optional.
        /// </summary>
        private static ShdslPortConfiguration ParsePortShdsl(XElement shdslElement)
        {
            if (shdslElement == null)
            {
                return null;
            }

            return new ShdslPortConfiguration() {
                GhsThreshold = (ShdslGhsThreshold)Enum.Parse(typeof(ShdslGhsThreshold), shdslElement.Attribute(XName.Get("GhsThreshold"))?.Value ?? "Disabled"),
                Emf = bool.Parse(shdslElement.Attribute(XName.Get("Emf"))?.Value ?? "false"),
                LowJitter = bool.Parse(shdslElement.Attribute(XName.Get("LowJitter"))?.Value ?? "false"),
                CoConfiguration = ParseCoConfiguration(shdslElement.Element(XName.Get("Co")))
            };
        }

        /// <summary>
        /// Returns null without a Co element. NoiseMargin defaults to Normal and is matched
        /// case-sensitively.
        /// </summary>
        private static ShdslCoConfiguration ParseCoConfiguration(XElement coElement)
        {
            if (coElement == null)
            {
                return null;
            }

            return new ShdslCoConfiguration() {
                NoiseMargin = (ShdslNoiseMargin)Enum.Parse(typeof(ShdslNoiseMargin), coElement.Attribute(XName.Get("NoiseMargin"))?.Value ?? "Normal"),
                LinkRate = ParseLinkRate(coElement.Attribute(XName.Get("LinkRate")))
            };
        }

        /// <summary>
        /// An absent attribute or "auto" (any case) gives automatic rate, and "turbo" gives turbo
        /// auto rate. Any other text must be an integer in kbit/s. For example, "2048" gives
        /// KiloBitsPerSecond = 2048, while "fast" throws FormatException.
        /// </summary>
        private static ShdslLinkRate ParseLinkRate(XAttribute linkRateAttribute)
        {
            if (linkRateAttribute == null || linkRateAttribute.Value.ToLower() == "auto")
            {
                return new ShdslAutoLinkRate();
            }

            if (linkRateAttribute.Value.ToLower() == "turbo")
            {
                return new ShdslTurboAutoLinkRate();
            }

            return new ShdslManualLinkRate() {
                KiloBitsPerSecond = int.Parse(linkRateAttribute.Value)
            };
        }

        /// <summary>
        /// Returns null when absent. Speed is required, and Unit defaults to KiloBitsPerSecond.
        /// </summary>
        private static EgressLimit ParseEgressLimit(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            return new EgressLimit() {
                Speed = uint.Parse(element.Attribute(XName.Get("Speed")).Value),
                Unit = ParsePortSpeedLimitUnit(element.Attribute(XName.Get("Unit"))?.Value ?? "KiloBitsPerSecond")
            };
        }

        /// <summary>
        /// Returns null when absent. PacketMatch defaults to All and Unit to KiloBitsPerSecond,
        /// while Speed is required.
        /// </summary>
        private static IngressLimit ParseIngressLimit(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            return new IngressLimit() {
                PacketMatch = (IngressPacketMatch)Enum.Parse(typeof(IngressPacketMatch), element.Attribute(XName.Get("PacketMatch"))?.Value ?? "All"),
                Speed = uint.Parse(element.Attribute(XName.Get("Speed")).Value),
                Unit = ParsePortSpeedLimitUnit(element.Attribute(XName.Get("Unit"))?.Value ?? "KiloBitsPerSecond")
            };
        }

        /// <summary>
        /// Matched case-sensitively, unlike port types. For example, "kilobitspersecond" throws
        /// ArgumentException.
        /// </summary>
        private static PortSpeedLimitUnit ParsePortSpeedLimitUnit(string value)
        {
            return (PortSpeedLimitUnit)Enum.Parse(
                typeof(PortSpeedLimitUnit),
                value
            );
        }

        /// <summary>
        /// Description defaults to an empty string. Vendor devices have it parsed by the vendor
        /// port-name parser, using the port type and firmware version. Other devices keep it
        /// verbatim as a generic name.
        /// </summary>
        private static TypedSinglePortName ParsePortName(XElement portElement, Common.Version osVersion, bool isVendorDevice)
        {
            var description = portElement.Attribute(XName.Get("Description")) == null
                ? ""
                : portElement.Attribute(XName.Get("Description")).Value;
            var type = portElement.Attribute(XName.Get("Type")) == null
                ? PortType.Ethernet
                : (PortType)Enum.Parse(typeof(PortType), portElement.Attribute(XName.Get("Type")).Value, true);

            if (isVendorDevice)
            {
                return Common.PortNameParser.ParseSingleTaldeVikPort(description, type, osVersion);
            }
            else
            {
                return new SingleGenericPortName(type, description);
            }
        }

        /// <summary>
        /// Case-insensitive, so "dsl" and "Dsl" give the same type. An unknown name throws
        /// ArgumentException.
        /// </summary>
        private static PortType ParsePortType(string portTypeString)
        {
            return (PortType)Enum.Parse(
                typeof(PortType),
                portTypeString,
                true
            );
        }

        /// <summary>
        /// Vid is checked explicitly so that a missing attribute gives a clear message. The
        /// optional Interface is matched by name without regard to case and must match exactly one
        /// parsed interface.
        /// </summary>
        private static Vlan ParseVlan(XElement vlanElement, IEnumerable<Port> ports, IEnumerable<DeviceInterface> interfaces)
        {
            if (vlanElement.Attribute(XName.Get("Vid")) == null)
            {
                throw new ApplicationException("Vlan element is missing the Vid attribute.");
            }

            return new Vlan(
                vid: ParseVid(vlanElement.Attribute(XName.Get("Vid")).Value),
                @interface: vlanElement.Attribute(XName.Get("Interface")) == null
                    ? null
                    : interfaces.Single(i => i.Name.Equals(vlanElement.Attribute(XName.Get("Interface")).Value, StringComparison.OrdinalIgnoreCase)),
                portConfigurations: vlanElement.Elements(XName.Get("PortConfiguration"))
                    .Select(el => ParseVlanPortConfiguration(el, ports))
            ) {
                // IgmpSnoopingEnabled defaults to false. Priority is handled by ParseVlanPriority.
                Priority = ParseVlanPriority(vlanElement.Attribute(XName.Get("Priority"))?.Value),
                IgmpSnoopingEnabled = bool.Parse(vlanElement.Attribute(XName.Get("IgmpSnoopingEnabled"))?.Value ?? "false")
            };
        }

        /// <summary>
        /// A missing attribute means Disabled. Otherwise the integer is cast straight to
        /// VlanPriority, so the numeric value is used as the enum value.
        /// </summary>
        private static VlanPriority ParseVlanPriority(string value)
        {
            if (value == null)
            {
                return VlanPriority.Disabled;
            }

            return (VlanPriority)int.Parse(value);
        }

        /// <summary>
        /// TryParse into uint rejects non-numeric and negative text, and the range check then
        /// rejects the rest. For example, "0" and "4097" fail, while "1" and "4096" pass. Both
        /// failures use the same message.
        /// </summary>
        private static uint ParseVid(string value)
        {
            uint vid;
            if (!uint.TryParse(value, out vid))
            {
                throw new ApplicationException(string.Format("Vid must be a number between 1 and 4096. Provided value was {0}", value));
            }

            if (vid < 1 || vid > 4096)
            {
                throw new ApplicationException(string.Format("Vid must be a number between 1 and 4096. Provided value was {0}", value));
            }

            return vid;
        }

        /// <summary>
        /// PortId must match exactly one device port. Mode is matched case-insensitively against
        /// PortMode names.
        /// </summary>
        private static VlanPortConfiguration ParseVlanPortConfiguration(XElement portConfigurationElement, IEnumerable<Port> ports)
        {
            return new VlanPortConfiguration(
                port: ports.Single(p => p.Id == int.Parse(portConfigurationElement.Attribute(XName.Get("PortId")).Value)),
                portMode: (VlanPortConfiguration.PortMode)Enum.Parse(typeof(VlanPortConfiguration.PortMode), portConfigurationElement.Attribute(XName.Get("Mode")).Value, true)
            );
        }

        /// <summary>
        /// The same Connections element supplies both device-to-device connections and
        /// host-to-device connections. They are read by two separate passes, each filtering on its
        /// own child element name.
        /// </summary>
        private static PhysicalNetwork ParsePhysicalNetwork(XElement physicalNetworkElement, IList<Device> devices, DorroZaHost dorroZaHost)
        {
            return new PhysicalNetwork(
                ParseConnections(physicalNetworkElement.Element(XName.Get("Connections")), devices),
                ParseDorroZaConnections(physicalNetworkElement.Element(XName.Get("Connections")), devices, dorroZaHost)
            );
        }

        /// <summary>
        /// Connections are checked in document order against those already accepted, so an error
        /// points at the first connection that reuses a port.
        /// </summary>
        private static IEnumerable<Connection> ParseConnections(XElement connectionsElement, IList<Device> devices)
        {
            var connections = new List<Connection>();
            foreach (var connectionElement in connectionsElement.Elements(XName.Get("Connection")))
            {
                // Up defaults to true when absent.
                var isFromConnectionUp = bool.Parse(connectionElement.Attribute(XName.Get("Up"))?.Value ?? "true");

                var leftDevice = devices.Single(d => d.Id == connectionElement.Attribute(XName.Get("LeftDevice")).Value);
                var leftPort = leftDevice.Ports.Single(p => p.Id == int.Parse(connectionElement.Attribute(XName.Get("LeftPort")).Value));
                var rightDevice = devices.Single(d => d.Id == connectionElement.Attribute(XName.Get("RightDevice")).Value);
                var rightPort = rightDevice.Ports.Single(p => p.Id == int.Parse(connectionElement.Attribute(XName.Get("RightPort")).Value));

                // This is checked after both ports are resolved, so a bad device or port id fails
                // first inside Single.
                if (leftDevice == rightDevice)
                {
                    throw new ApplicationException("Self connected device detected.");
                }

                // A port may take part in only one connection, on either side. For example, after
                // A:1-B:2 is accepted, a later B:2-C:3 fails, because B:2 already appears as the
                // RightPort of the first connection. Host connections are not included in this
                // check.
                var leftConnectedAlready = connections.Any(c => c.LeftPort == leftPort || c.RightPort == leftPort);
                var rightConnectedAlready = connections.Any(c => c.LeftPort == rightPort || c.RightPort == rightPort);
                if (leftConnectedAlready || rightConnectedAlready)
                {
                    throw new ApplicationException("Multiple connections on same physical port");
                }

                connections.Add(new Connection(
                    leftDevice, leftPort,
                    rightDevice, rightPort,
                    isFromConnectionUp
                ));
            }

            return connections;
        }

        private static IEnumerable<DorroZaConnection> ParseDorroZaConnections(XElement connectionsElement, IList<Device> devices, DorroZaHost dorroZaHost)
        {
            var connections = new List<DorroZaConnection>();
            foreach (var connectionElement in connectionsElement.Elements(XName.Get("DorroZaConnection")))
            {
                // SingleOrDefault gives null when no host interface has that exact, case-sensitive
                // name, and the null is passed into the connection. The device and port lookups
                // use Single and throw instead.
                var hostInterface = dorroZaHost.Interfaces
                    .SingleOrDefault(i => i.Name == connectionElement.Attribute(XName.Get("Interface")).Value);

                var device = devices.Single(d => d.Id == connectionElement.Attribute(XName.Get("Device")).Value);
                var port = device.Ports.Single(p => p.Id == int.Parse(connectionElement.Attribute(XName.Get("Port")).Value));

                connections.Add(new DorroZaConnection(
                    hostInterface,
                    device, port
                ));
            }

            return connections;
        }

        /// <summary>
        /// Counts each value with a Dictionary and then reports all values seen more than once in a
        /// single exception. For example, port ids {5, 7, 5} give counts {5:2, 7:1}, and the
        /// message lists "* 5" under "Non unique Device Port Id". Equality follows the default
        /// comparer for T.
        /// </summary>
        private static void VerifyUniqueSet<T>(IEnumerable<T> set, string errorClassification)
        {
            var dictionary = new Dictionary<T, int>();
            foreach (var item in set)
            {
                if (dictionary.ContainsKey(item))
                {
                    dictionary[item] = dictionary[item] + 1;
                }
                else
                {
                    dictionary.Add(item, 1);
                }
            }

            var dupes = dictionary.Where(kvp => kvp.Value > 1).ToArray();
            if (dupes.Length > 0)
            {
                var error = new StringBuilder(
                    string.Format("Non unique {0}: ", errorClassification)
                );
                error.AppendLine();

                foreach (var dupe in dupes)
                {
                    error.AppendFormat("* {0}", dupe.Key);
                    error.AppendLine();
                }

                throw new ApplicationException(error.ToString());
            }
        }
        #endregion

        #region Parsing Constants
        /// <summary>
        /// Shared, compiled pattern used by ParsePortLldpId. Singleline lets the value part contain
        /// line breaks.
        /// </summary>
        private static readonly Regex s_lldpPortIdAttribute = new Regex(
            "^(?<type>[^\\:]+)\\:(?<value>.*)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled
        );
        #endregion

        #region Instance Fields
        /// <summary>
        /// Set once in the constructor and read only by ParseDevice.
        /// </summary>
        private readonly VendorBranding.IVendor m_vendor;
        #endregion
    }
}
