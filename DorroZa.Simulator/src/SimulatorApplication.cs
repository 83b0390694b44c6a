/*
 * Keeps a simulated network topology, parsed from a definition file, and exposes a fixed set of
 * simulated service objects; most of them are given this instance so they can read and change that
 * shared topology. Loading, reloading and factory resets all run inside write transactions built
 * on one reader-writer lock. Callers get read or write transactions on the same lock through
 * BeginReadTransaction and BeginWriteTransaction. The constructor creates every service first and
 * assigns the topology file last. FactoryResetNetwork opens a write transaction and then calls
 * FactoryResetDevice, which opens another on the same lock, so this nesting relies on the lock's
 * recursion policy.
 */
using System;
using System.Linq;
using System.Threading;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.Talrono;
using DorroZa.Services.Discovery.SdMdns;
using DorroZa.Services.Fenbeza;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.Fdb;
using DorroZa.Services.TaldeVik.Frnt;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;
using DorroZa.Services.TaldeVik.Security.MacFilter;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;
using DorroZa.Services.TaldeVik.Snmp;
using DorroZa.Services.TaldeVik.Sys;
using DorroZa.Services.TaldeVik.Vlan;
using DorroZa.Simulator.Models;
using DorroZa.Simulator.SimulatedServices;
using DorroZa.Syslog;
using Vlan = DorroZa.Simulator.Models.Vlan;

namespace DorroZa.Simulator
{
  /// <summary>
  /// Implements both the application interface and the services interface. Most simulated services
  /// take this object in their constructor, so they reach the topology and the other services
  /// through it.
  /// </summary>
  public class SimulatorApplication : ISimulatorApplication, ISimulatorServices
  {
    /// <summary>
    /// Replaced as a whole each time TopologyDefinitionFile is set. It is never edited in place by
    /// that setter.
    /// </summary>
    private Topology m_topology;
    /// <summary>
    /// Path last given to TopologyDefinitionFile; it may be null. While it is null, ReloadNetwork
    /// does nothing.
    /// </summary>
    private string m_topologyDefinitionPath;

    /// <summary>
    /// Built with the vendor, and used only by the TopologyDefinitionFile setter to turn a path
    /// into a Topology.
    /// </summary>
    private readonly TopologyParser m_topologyParser;

    private readonly SimulatedDeviceScanner m_deviceScanner;
    private readonly SimulatedDeviceQuery m_deviceQuery;
    private readonly SimulatedArpClient m_arpClient;
    private readonly SimulatedPingClient m_pingClient;
    private readonly SimulatedLocalInterface m_localInterface;
    private readonly SimulatedTaldeVik4XFirmwareService m_taldevik4XFirmwareService;
    private readonly SimulatedTaldeVik5XFirmwareService m_taldevik5XFirmwareService;
    private readonly SimulatedLldpListener m_lldpListener;
    private readonly SimulatedSnmpClientFactory m_snmpClientFactory;
    private readonly SimulatedSnmpTrapHost m_snmpTrapHost;
    private readonly SimulatedHighLevelSnmpClient m_simulatedHighLevelSnmpClient;
    private readonly SimulatedDorroZaHttpSessionFactory m_simulatedDorroZaHttpSessionFactory;
    private readonly SimulatedDeviceTechSupport m_simulatedDeviceTechSupport;
    private readonly SimulatedConfigService m_simulatedConfigService;
    private readonly SimulatedVlanService m_simulatedVlanService;
    private readonly SimulatedFrntService m_simulatedFrntService;
    private readonly SimulatedSnmpService m_simulatedSnmpService;
    private readonly DeviceTemperatureTrapGenerator m_deviceTemperatureTrapGenerator;
    private readonly SimulatedStpService m_simulatedStpService;
    private readonly SimulatedSysService m_simulatedSysService;
    private readonly SimulatedEthService m_simulatedEthService;
    private readonly SimulatedShdslService m_simulatedShdslService;
    private readonly LinkBreakerOrchestrator m_linkBreakerOrchestrator;
    private readonly SimulatedFirmwareDatabase m_simulatedFirmwareDatabase;
    private readonly SimulatedScanningService m_simulatedScanningService;
    private readonly SimulatedPortAccess8021xService m_portAccess8021XService;
    private readonly SimulatedMacFilterApplicationService m_simulatedMacFilterApplicationService;
    private readonly SimulatedPortsService m_simulatedPortsService;
    private readonly SimulatedCpuLimitService m_cpuLimitService;
    private readonly SimulatedManagementScanner m_simulatedManagementScanner;
    private readonly SimulatedProtocolDisabler m_simulatedProtocolDisabler;
    private readonly SimulatedAdminPasswordSetter m_simulatedAdminPasswordSetter;
    private readonly SimulatedRouterDeviceService m_routerDeviceService;
    private readonly SimulatedSdMdnsDeviceScanner m_sdMdnsDeviceScanner;
    private readonly SimulatedInterpreterService m_simulatedInterpreterService;

    /// <summary>
    /// One lock shared by every read and write transaction handed out by this class. It is created
    /// with LockRecursionPolicy.SupportsRecursion, so a thread can open a transaction while it
    /// already holds one.
    /// </summary>
    private readonly ReaderWriterLockSlim m_transactionLock;

    private readonly SimulatedInterpreterFactory m_simulatedInterpreterFactory;
    private readonly SimulatedSyslogServer m_simulatedSyslogServer;
    private readonly SimulatedDiagnosticsEngine m_simulatedDiagnosticsEngine;
    private readonly SimulatedCliScriptExecuter m_simulatedCliScriptExecuter;
    private readonly SimulatedTalronoAddressService m_simulatedTalronoAddressService;
    private readonly SimulatedTalronoFirmwareService m_simulatedTalronoFirmwareService;
    private readonly SimulatedFenbezaBasicSetupService m_simulatedFenbezaBasicSetupService;

    public SimulatorApplication(string pathToTopologyDefinition, IVendor vendor, ITimeProvider timeProvider)
    {
      
      m_topologyParser = new TopologyParser(vendor);
      // The device scanner and the SD-mDNS scanner are the only services here that get the vendor
      // besides the parser and the config service.
      m_deviceScanner = new SimulatedDeviceScanner(this, vendor);
      m_deviceQuery = new SimulatedDeviceQuery(this);
      m_arpClient = new SimulatedArpClient(this);
      m_pingClient = new SimulatedPingClient(this);
      m_localInterface = new SimulatedLocalInterface(this);
      m_taldevik4XFirmwareService = new SimulatedTaldeVik4XFirmwareService(this);
      m_taldevik5XFirmwareService = new SimulatedTaldeVik5XFirmwareService();
      m_lldpListener = new SimulatedLldpListener(this);
      m_snmpClientFactory = new SimulatedSnmpClientFactory(this);
      m_snmpTrapHost = new SimulatedSnmpTrapHost(this);
      m_simulatedHighLevelSnmpClient = new SimulatedHighLevelSnmpClient(this);
      m_simulatedDorroZaHttpSessionFactory = new SimulatedDorroZaHttpSessionFactory();
      m_simulatedConfigService = new SimulatedConfigService(this, vendor);
      m_simulatedDeviceTechSupport = new SimulatedDeviceTechSupport(this);
      m_simulatedVlanService = new SimulatedVlanService(this);
      m_simulatedFrntService = new SimulatedFrntService(this);
      m_simulatedSnmpService = new SimulatedSnmpService(this);
      m_simulatedStpService = new SimulatedStpService(this);
      m_simulatedEthService = new SimulatedEthService(this);
      m_simulatedShdslService = new SimulatedShdslService(this);
      m_simulatedSysService = new SimulatedSysService();
      // The link breaker and the temperature trap generator take m_snmpTrapHost rather than this.
      // It must already be assigned above, or they would receive null.
      m_linkBreakerOrchestrator = new LinkBreakerOrchestrator(m_snmpTrapHost);
      m_deviceTemperatureTrapGenerator = new DeviceTemperatureTrapGenerator(m_snmpTrapHost);
      m_simulatedFirmwareDatabase = new SimulatedFirmwareDatabase();
      m_simulatedScanningService = new SimulatedScanningService(this);
      m_portAccess8021XService = new SimulatedPortAccess8021xService(this);
      m_simulatedMacFilterApplicationService = new SimulatedMacFilterApplicationService();
      m_simulatedPortsService = new SimulatedPortsService(this);
      m_cpuLimitService = new SimulatedCpuLimitService(this);
      m_sdMdnsDeviceScanner = new SimulatedSdMdnsDeviceScanner(this, vendor);
      m_simulatedInterpreterService = new SimulatedInterpreterService(this);
      // Depends on m_simulatedInterpreterService, which is created on the line above; the order of
      // these two lines matters.
      m_simulatedInterpreterFactory = new SimulatedInterpreterFactory(m_simulatedInterpreterService, this);
      // A single HardeningController is shared by the management scanner, the protocol disabler
      // and the admin password setter, so all three work through the same controller.
      var ctrl = new HardeningController(this);
      m_simulatedManagementScanner = new SimulatedManagementScanner(ctrl);
      m_simulatedProtocolDisabler = new SimulatedProtocolDisabler(ctrl);
      m_simulatedAdminPasswordSetter = new SimulatedAdminPasswordSetter(ctrl);
      m_routerDeviceService = new SimulatedRouterDeviceService(this);
      // Must exist before the assignment to TopologyDefinitionFile below, because that setter
      // opens a write transaction on this lock.
      m_transactionLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
      m_simulatedSyslogServer = new SimulatedSyslogServer();
      // The diagnostics engine is the only service given the injected time provider.
      m_simulatedDiagnosticsEngine = new SimulatedDiagnosticsEngine(this, timeProvider);
      m_simulatedCliScriptExecuter = new SimulatedCliScriptExecuter();
      m_simulatedTalronoAddressService = new SimulatedTalronoAddressService(this);
      m_simulatedTalronoFirmwareService = new SimulatedTalronoFirmwareService(this);
      m_simulatedFenbezaBasicSetupService = new SimulatedFenbezaBasicSetupService(this);

      // Last step of construction: it parses the file under a write lock, or builds an empty
      // topology when the path is null.
      TopologyDefinitionFile = pathToTopologyDefinition;
    }

    /// <summary>
    /// Resets every device in the current topology inside one outer write transaction. Each
    /// FactoryResetDevice call then nests its own write transaction on the same recursive lock.
    /// </summary>
    public void FactoryResetNetwork()
    {
      using (BeginWriteTransaction())
      {
        foreach (var device in m_topology.Devices)
        {
          FactoryResetDevice(device);
        }
      }
    }

    /// <summary>
    /// Parses the last assigned file again through the setter. This discards any in-memory changes
    /// the simulated services made to the topology. With a null path the current topology, for
    /// example an empty one, is left untouched.
    /// </summary>
    public void ReloadNetwork()
    {
      if (m_topologyDefinitionPath != null)
      {
        TopologyDefinitionFile = m_topologyDefinitionPath;
      }
    }

    public string TopologyDefinitionFile
    {
      get => m_topologyDefinitionPath;
      set
      {
        using (BeginWriteTransaction())
        {
          // Parsing happens before the path is stored. If Parse throws, both m_topology and
          // m_topologyDefinitionPath keep their previous values.
          m_topology = value != null ? m_topologyParser.Parse(value) : Topology.MakeEmpty();
          m_topologyDefinitionPath = value;
        }
      }
    }

    public void FactoryResetDevice(Device device)
    {
      using (BeginWriteTransaction())
      {
        device.Vlans.Clear();
        // Every reset device gets this same fixed address. The interface's Device is set so it
        // refers back to the device it belongs to.
        var vlan1IeSvi = new DeviceInterface("vlan1", new CidrAddress("192.168.2.200/24")) { Device = device };
        // Builds the VLAN 1 membership from the device's current port list, one Untagged entry per
        // port.
        device.Vlans.Add(new Vlan(1, vlan1IeSvi, device.Ports.Select(p => new VlanPortConfiguration(p, VlanPortConfiguration.PortMode.Untagged))));
        // Frnt and Rstp are cleared to null, while Snmp and CpuLimit below are replaced with
        // freshly constructed objects rather than nulled.
        device.Frnt = null;
        device.Rstp = null;
        device.Snmp = new Snmp();
        // Clears the device-level aggregate list; the per-port AggregatingPort links are cleared
        // in the loop below.
        device.AggregatePorts.Clear();
        device.CpuLimit = new CpuLimit();
        // An SHDSL device configuration is only created when the device has a DSL port. Devices
        // without one keep whatever Shdsl value they had before.
        if (device.Ports.Any(p => p.Type == PortType.Dsl))
        {
          device.Shdsl = new ShdslDeviceConfiguration();
        }
        // Per-port reset: speed goes back to "auto", and the ingress and egress limits,
        // aggregation link and RSTP settings are cleared.
        foreach (var port in device.Ports)
        {
          port.Speed = "auto";
          port.IngressLimit = null;
          port.EgressLimit = null;
          port.AggregatingPort = null;
          port.Rstp = null;
          // Only ports that already hold a SHDSL configuration get a fresh default one. Ports
          // whose Shdsl is null stay null.
          if (port.Shdsl != null)
          {
            port.Shdsl = new ShdslPortConfiguration();
          }
        }
      }
    }

    /// <summary>
    /// Returns a new ReadTransaction over the shared lock. Callers dispose it, usually with using,
    /// to end the transaction.
    /// </summary>
    public IDisposable BeginReadTransaction()
    {
      return new ReadTransaction(m_transactionLock);
    }

    /// <summary>
    /// Returns a new WriteTransaction over the same lock that this class's own topology changes
    /// use.
    /// </summary>
    public IDisposable BeginWriteTransaction()
    {
      return new WriteTransaction(m_transactionLock);
    }

    /// <summary>
    /// Returns the current topology reference. After a reload, a reference obtained earlier still
    /// points to the replaced topology.
    /// </summary>
    public Topology Topology => m_topology;

    /// <summary>
    /// Each service property returns the instance created in the constructor, so callers see the
    /// same object for the life of the application.
    /// </summary>
    public Services.IDeviceScanner DeviceScanner => m_deviceScanner;
    public IDeviceQuery DeviceQuery => m_deviceQuery;
    public IArpClient ArpClient => m_arpClient;
    public IPingClient PingClient => m_pingClient;
    public ILocalInterface LocalInterface => m_localInterface;
    public ITaldeVik4XFirmwareService TaldeVik4XFirmwareService => m_taldevik4XFirmwareService;
    public ITaldeVik5XFirmwareService TaldeVik5XFirmwareService => m_taldevik5XFirmwareService;
    public ILldpListener LldpListener => m_lldpListener;
    public ISnmpClientFactory SnmpClientFactory => m_snmpClientFactory;
    public ISnmpTrapHost SnmpTrapHost => m_snmpTrapHost;
    public IHighLevelSnmpClient HighLevelSnmpClient => m_simulatedHighLevelSnmpClient;
    public IDorroZaHttpSessionFactory DorroZaHttpSessionFactory => m_simulatedDorroZaHttpSessionFactory;
    public Services.Config.IService ConfigService => m_simulatedConfigService;
    public IDeviceTechSupport DeviceTechSupport => m_simulatedDeviceTechSupport;
    public IVlanService VlanService => m_simulatedVlanService;
    public IFrntService FrntService => m_simulatedFrntService;
    public ISnmpService SnmpService => m_simulatedSnmpService;
    public Services.TaldeVik.Stp.IService StpService => m_simulatedStpService;
    public Services.TaldeVik.Eth.IService EthService => m_simulatedEthService;
    public Services.TaldeVik.Shdsl.IService ShdslService => m_simulatedShdslService;
    public ISysService SysService => m_simulatedSysService;
    public ILinkBreakerOrchestrator LinkBreakerOrchestrator => m_linkBreakerOrchestrator;
    public IFirmwareDatabase FirmwareDatabase => m_simulatedFirmwareDatabase;
    public IDeviceTemperatureTrapGenerator DeviceTemperatureTrapGenerator => m_deviceTemperatureTrapGenerator;
    public IScanningService ScanningService => m_simulatedScanningService;
    public Services.TaldeVik.Security.PortAccess8021x.IService PortAccess8021XService => m_portAccess8021XService;
    public Services.TaldeVik.Security.MacFilter.IService MacFilterApplicationService => m_simulatedMacFilterApplicationService;
    public IPortsService PortsService => m_simulatedPortsService;
    public Services.TaldeVik.CPU.ICpuLimitService CpuLimitService => m_cpuLimitService;
    public Services.TaldeVik.Security.Hardening.Management.IScannerService ManagementScanner => m_simulatedManagementScanner;
    public Services.TaldeVik.Security.IProtocolDisabler ProtocolDisabler => m_simulatedProtocolDisabler;
    public Services.TaldeVik.Security.IAdminPasswordSetter AdminPasswordSetter => m_simulatedAdminPasswordSetter;
    public IRouterDeviceService RouterDeviceService => m_routerDeviceService;
    public Services.Discovery.SdMdns.IDeviceScanner SdMdnsDeviceScanner => m_sdMdnsDeviceScanner;
    public Services.Cli.IInterpreterService InterpreterService => m_simulatedInterpreterService;
    public Cli.IInterpreterFactory InterpreterFactory => m_simulatedInterpreterFactory;
    public IServer SyslogServer => m_simulatedSyslogServer;
    public Diagnostics.IEngine DiagnosticsEngine => m_simulatedDiagnosticsEngine;
    public Services.Cli.IScriptExecuter ScriptExecuter => m_simulatedCliScriptExecuter;
    public IAddressService TalronoAddressService => m_simulatedTalronoAddressService;
    public IFirmwareService TalronoFirmwareService => m_simulatedTalronoFirmwareService;
    public IBasicSetupService FenbezaBasicSetupService => m_simulatedFenbezaBasicSetupService;
  }
}
