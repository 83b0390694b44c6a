/*
 * Bundles the services a simulated environment offers, one get-only property each. They cover
 * device discovery and queries, ARP and ping, firmware, LLDP, SNMP, HTTP sessions, configuration
 * and per-protocol settings, security hardening, CLI interpretation, syslog, diagnostics and
 * script execution. Two members, LinkBreakerOrchestrator and DeviceTemperatureTrapGenerator, are
 * the simulator's own contracts for changing link state and raising temperature traps. The
 * interface only exposes these objects; how they are created and whether they share state is up to
 * the implementing class.
 */
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Services.Config;
using DorroZa.Services.Discovery.SdMdns;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.CPU;
using DorroZa.Services.TaldeVik.Eth;
using DorroZa.Services.TaldeVik.Fdb;
using DorroZa.Services.TaldeVik.Frnt;
using DorroZa.Services.TaldeVik.Security;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;
using DorroZa.Services.TaldeVik.Security.MacFilter;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;
using DorroZa.Services.TaldeVik.Shdsl;
using DorroZa.Services.TaldeVik.Snmp;
using DorroZa.Services.TaldeVik.Stp;
using DorroZa.Services.TaldeVik.Sys;
using DorroZa.Services.TaldeVik.Vlan;
using DorroZa.Syslog;
using DorroZa.Diagnostics;
using DorroZa.Services.Talrono;
using DorroZa.Services.Fenbeza;

namespace DorroZa.Simulator
{
    public interface ISimulatorServices
    {
        /// <summary>
        /// Written in full because DorroZa.Services.Discovery.SdMdns, also imported here, declares
        /// an IDeviceScanner too; SdMdnsDeviceScanner below is that other one.
        /// </summary>
        DorroZa.Services.IDeviceScanner DeviceScanner { get; }
        IDeviceQuery DeviceQuery { get; }
        IArpClient ArpClient { get; }
        IPingClient PingClient { get; }
        ILocalInterface LocalInterface { get; }
        ITaldeVik4XFirmwareService TaldeVik4XFirmwareService { get; }
        ITaldeVik5XFirmwareService TaldeVik5XFirmwareService { get; }
        ILldpListener LldpListener { get; }
        ISnmpClientFactory SnmpClientFactory { get; }
        ISnmpTrapHost SnmpTrapHost { get; }
        IHighLevelSnmpClient HighLevelSnmpClient { get; }
        IDorroZaHttpSessionFactory DorroZaHttpSessionFactory { get; }
        /// <summary>
        /// Several imported namespaces each declare an IService, so ConfigService, StpService,
        /// EthService, ShdslService, PortAccess8021XService and MacFilterApplicationService name
        /// their types in full; a bare IService would be ambiguous and not compile.
        /// </summary>
        DorroZa.Services.Config.IService ConfigService { get; }
        IDeviceTechSupport DeviceTechSupport { get; }
        IVlanService VlanService { get; }
        IFrntService FrntService { get; }
        ISnmpService SnmpService { get; }
        DorroZa.Services.TaldeVik.Stp.IService StpService { get; }
        DorroZa.Services.TaldeVik.Eth.IService EthService { get; }
        DorroZa.Services.TaldeVik.Shdsl.IService ShdslService { get; }
        ISysService SysService { get; }
        ILinkBreakerOrchestrator LinkBreakerOrchestrator { get; }
        IFirmwareDatabase FirmwareDatabase { get; }
        IDeviceTemperatureTrapGenerator DeviceTemperatureTrapGenerator { get; }
        IScanningService ScanningService { get; }
        DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService PortAccess8021XService { get; }
        DorroZa.Services.TaldeVik.Security.MacFilter.IService MacFilterApplicationService { get; }
        IPortsService PortsService { get; }
        ICpuLimitService CpuLimitService { get; }
        IScannerService ManagementScanner { get; }
        IProtocolDisabler ProtocolDisabler { get; }
        IAdminPasswordSetter AdminPasswordSetter { get; }
        IRouterDeviceService RouterDeviceService { get; }
        DorroZa.Services.Discovery.SdMdns.IDeviceScanner SdMdnsDeviceScanner { get; }
        IInterpreterService InterpreterService { get; }
        /// <summary>
        /// DorroZa.Cli is not among the imported namespaces, so this type must be written in full.
        /// </summary>
        DorroZa.Cli.IInterpreterFactory InterpreterFactory { get; }
        IServer SyslogServer { get; }
        IEngine DiagnosticsEngine { get; }
        IScriptExecuter ScriptExecuter { get; }
        DorroZa.Services.Talrono.IAddressService TalronoAddressService { get; }
        DorroZa.Services.Talrono.IFirmwareService TalronoFirmwareService { get;  }
        IBasicSetupService FenbezaBasicSetupService { get; }
    }
}
