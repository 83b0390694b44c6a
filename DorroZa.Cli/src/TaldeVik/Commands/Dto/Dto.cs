/*
 * Plain data records that describe device state: ports with their RSTP and FRNT flags, FRNT and
 * STP configuration with the ports they can draw from, forwarding-database entries, router
 * authentication variants, and SNMP, threshold and system-info settings. Most types are mutable
 * property bags. A few constructors create child collections or sub-objects up front so callers
 * can fill them without null checks. Types nest by composition; for example, FrntStatus holds a
 * FrntConfiguration, whose Coupling holds Uplinks, and StpStatus pairs an StpConfiguration with
 * its Port list. The two threshold configurations and ServiceStatus fix their contents at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Common;
using ExtensionMethods = System.Linq.Enumerable;

namespace DorroZa.Cli.TaldeVik.Commands.Dto
{
    /// <summary>
    /// An aggregate is itself a Port, so it inherits the RSTP and FRNT sub-objects created by the
    /// Port constructor. ComponentPorts is not initialized and stays null until it is assigned.
    /// </summary>
    public class AggregatePort : Port
    {
        public bool IsStatic { get; set; }
        public IList<Port> ComponentPorts { get; set; }
    }

    public class Coupling
    {
        /// <summary>
        /// Starts with an empty list so callers can add uplinks at once. The public setter can
        /// still replace the list later.
        /// </summary>
        public Coupling()
        {
            Uplinks = new List<Uplink>();
        }
        public IList<Uplink> Uplinks { get; set; }
    }

    public class FrntStatus
    {
        public FrntConfiguration Configuration { get; set; }
        public IEnumerable<Port> AvailablePorts { get; set; }
    }

    public class ForwardingDatabase
    {
        /// <summary>
        /// Entries begins empty rather than null, so a database with no learned addresses
        /// enumerates as zero entries.
        /// </summary>
        public ForwardingDatabase()
        {
            Entries = new List<Entry>();
        }

        public IList<Entry> Entries { get; set; }
        public System.TimeSpan AgingTime { get; set; }

        public class Entry
        {
            public MacAddress Mac { get; set; }
            public string Vlan { get; set; }
            public string State { get; set; }
            /// <summary>
            /// Ports is a list, so one entry can map an address to several ports.
            /// </summary>
            public IList<BasePortName> Ports { get; set; }
        }
    }

    public class FrntConfiguration
    {
        public FrntMode Mode { get; set; }
        public SingleTaldeVikPortName PortMName { get; set; }
        public SingleTaldeVikPortName PortNName { get; set; }
        public Coupling Coupling { get; set; }
    }

    /// <summary>
    /// One of three concrete RouterAuthentication variants. The OSPF and RIP dictionaries hold them
    /// through the abstract base, so consumers tell them apart by runtime type. KeyId is a byte,
    /// which limits it to 0–255.
    /// </summary>
    public class Md5RouterAuthentication : RouterAuthentication
    {
        public byte KeyId { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// Has no fields; its type alone carries the information.
    /// </summary>
    public class NoRouterAthentication : RouterAuthentication
    {}

    public class OspfSettings
    {
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Holds one authentication variant per string key. A missing key and a key mapped to
        /// NoRouterAthentication are distinct states.
        /// </summary>
        public IDictionary<string, RouterAuthentication> AuthSettingsPerInterface { get; set; }
    }

    public class PlainTextRouterAuthentication : RouterAuthentication
    {
        public string Secret { get; set; }
    }

    public class Port 
    {
        /// <summary>
        /// Creates the RSTP and FRNT attribute objects up front, so code can set flags such as
        /// port.Rstp.IsEnabled without a null check. LinkUp and IsDualHomingPort are set to false,
        /// which is also the bool default.
        /// </summary>
        public Port()
        {
            Rstp = new RstpAttributes();
            Frnt = new FrntAttributes();
            LinkUp = false;
            IsDualHomingPort = false;
        }
        
        public LldpPortId LldpPortId { get; set; }
        public SingleTaldeVikPortName Name { get; set; }
        public RstpAttributes Rstp { get; set; }
        public FrntAttributes Frnt { get; set; }

        public bool LinkUp { get; set; }
        public bool IsLinkDownAlarmEnabled { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Meant for aggregate ports with FTS/MRP since RSTP can't be enabled on AGG ports with a STP/MRP coupling
        /// </summary>
        public bool IsDualHomingPort { get; set; }

        /// <summary>
        /// Delegates to Name, so Name must be assigned before a Port is formatted or interpolated;
        /// with Name null this throws NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            return Name.ToString();
        }

        public class RstpAttributes
        {
            public bool IsEnabled { get; set; }
            public bool IsAdminEdge { get; set; }
        }
        public class FrntAttributes
        {
            public bool IsMPort { get; set; }
            public bool IsNPort { get; set; }

            /// <summary>
            /// True when either flag or both are set. For example, IsMPort false and IsNPort true
            /// gives true, while both false gives false.
            /// </summary>
            public bool IsEitherPort
            {
                get { return IsMPort || IsNPort; }
            }
        }

    }

    public class PortStatus
    {
        public TypedSinglePortName Name { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class RipSettings
    {
        public bool IsEnabled { get; set; }
        public IDictionary<string, RouterAuthentication> AuthSettingsPerInterface { get; set; }
    }

    /// <summary>
    /// Has no members and serves only as the common type for the MD5, plain-text and
    /// no-authentication variants.
    /// </summary>
    public abstract class RouterAuthentication
    {
    }

    public class RouterSettings
    {
        public OspfSettings OspfSettings { get; set; }
        public RipSettings RipSettings { get; set; }
    }

    public class ServiceStatus
    {
        /// <summary>
        /// Get-only auto-properties assigned only in the constructor, so a ServiceStatus cannot
        /// change after creation.
        /// </summary>
        public ServiceMode Mode { get; }
        public Service Service { get; }

        public ServiceStatus(ServiceMode serviceMode, Service service)
        {
            Mode = serviceMode;
            Service = service;
        }
    }
    
    public class SnrThresholdConfiguration
    {
        /// <summary>
        /// Filled once by the constructor and never reassigned.
        /// </summary>
        private readonly List<Threshold> m_thresholds;

        /// <summary>
        /// ToList copies the sequence at once, so a lazy query runs here and later changes to the
        /// source do not show through. A null argument makes ToList throw ArgumentNullException.
        /// </summary>
        public SnrThresholdConfiguration(IEnumerable<Threshold> thresholds)
        {
            m_thresholds = ExtensionMethods.ToList(thresholds);
        }

        /// <summary>
        /// Exposed as IEnumerable, so callers get only enumeration through this property, although
        /// each Threshold object stays mutable.
        /// </summary>
        public IEnumerable<Threshold> Thresholds
        {
            get { return m_thresholds; }
        }

        public class Threshold
        {
            public int Rising { get; set; }
            public int Falling { get; set; }
            public bool IsHighCondition { get; set; }
        }
    }

    public class StpConfiguration
    {
        public bool Enabled { get; set; }
        public int BridgePriority { get; set; }
        public IEnumerable<StpPortConfiguration> Ports { get; set; }
    }

    public class SnmpConfiguration
    {
        public string ReadOnlyCommunity { get; set; }
        public string ReadWriteCommunity { get; set; }
        public string TrapCommunity { get; set; }
        /// <summary>
        /// Uses three fixed trap host slots rather than a collection; the SecurityStatus SNMP
        /// record uses an array instead.
        /// </summary>
        public IPAddress TrapHost1 { get; set; }
        public IPAddress TrapHost2 { get; set; }
        public IPAddress TrapHost3 { get; set; }
    }

    public class StpPortConfiguration
    {
        /// <summary>
        /// The constructor requires all three values, but the setters stay public, so callers can
        /// still change them afterwards.
        /// </summary>
        public StpPortConfiguration(SingleTaldeVikPortName portName, bool enable, bool adminEdge)
        {
            PortName = portName;
            Enabled = enable;
            AdminEdge = adminEdge;
        }

        public SingleTaldeVikPortName PortName { get; set; }
        public bool Enabled { get; set; }
        public bool AdminEdge { get; set; }
    }

    public class StpStatus
    {
        public StpConfiguration Configuration { get; set; }
        public IList<Port> AvailablePorts { get; set; }
    }

    public class SystemInfo
    {
        public string Architecture { get; set; }
        public string Platform { get; set; }
        public string Product { get; set; }
    }


    /// <summary>
    /// Has the same shape and eager copying as SnrThresholdConfiguration but its own nested
    /// Threshold type, so the two kinds of threshold are not interchangeable.
    /// </summary>
    public class TemperatureThresholdConfiguration
    {
        private readonly List<Threshold> m_thresholds;

        public TemperatureThresholdConfiguration(IEnumerable<Threshold> thresholds)
        {
            m_thresholds = ExtensionMethods.ToList(thresholds);
        }

        public IEnumerable<Threshold> Thresholds
        {
            get { return m_thresholds; }
        }

        public class Threshold
        {
            public int Rising { get; set; }
            public int Falling { get; set; }
            public bool IsHighCondition { get; set; }
        }
    }

    public class Uplink
    {
        public SingleTaldeVikPortName PortName { get; set; }
        /// <summary>
        /// A plain int; nothing here checks its range or its uniqueness among a Coupling's uplinks.
        /// </summary>
        public int Priority { get; set; }
    }

}
