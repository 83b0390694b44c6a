/*
 * Builds an Autofac container that joins the real application services and commands to a simulator
 * loaded from a definition file. Jobs and tests resolve services from it and run them against the
 * simulated network. Project state comes from an AppKit created with the kit, and settings live in
 * a private temp folder. Discover runs an ICMP scan over every simulated device and returns the
 * resulting project nodes. Dispose tears down the container, the AppKit and the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Autofac;
using DorroZa.ApplicationServices;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Simulator;
using DorroZa.Tests.ApplicationServices;
using DorroZa.Tests.Services;
using log4net;
using VendorBranding;

namespace DorroZa.Tests.Jobs
{
    /// <summary>
    /// The program as ViewModelLocator joins it in simulation mode, for the services the jobs
    /// drive: one SimulatorApplication loaded from a shipped definition, its services forwarded
    /// as the locator forwards them, and the real application services and commands above them.
    /// The project comes from AppKit (the GUI's TagHolder attached objects, the vendor Branding).
    /// </summary>
    internal sealed class JobKit : IDisposable
    {
        /// <summary>
        /// Bounds how long Discover waits for its scan.
        /// </summary>
        public static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Holds the settings file and any files jobs write. It is disposed last.
        /// </summary>
        private readonly TempFolder m_folder = new TempFolder();

        /// <summary>
        /// Names a file in the "Simulator Definitions" folder under the test output directory.
        /// </summary>
        public JobKit(string definition = "TaldeVik FRNT ring.xml")
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(LogManager.GetLogger("App")).As<ILog>();
            // Kit is an auto-property initializer, which C# runs before this constructor body, so
            // Kit.Vendor and Kit.Project are already set here.
            builder.RegisterInstance(Kit.Vendor).As<IVendor>();
            builder.RegisterInstance(m_folder.Settings()).As<DorroZa.DataAccess.Settings.IAppSettings>();
            // The kit's project is registered as the open project, so services and view models
            // work on the same network the tests inspect.
            builder.RegisterInstance(new GlobalState { CurrentlyOpenProject = Kit.Project }).As<IGlobalState>();
            // Stand-in: the GUI's UIThreadSynchronizer needs a WPF Application; this one runs
            // UI-thread work inline on the default scheduler.
            builder.RegisterInstance(new InlineUiThread()).As<IUIThreadSynchronizer>();
            // Messenger.Default is MvvmLight's process-wide instance. Messages sent through it
            // reach every kit in the same process.
            builder.RegisterInstance(GalaSoft.MvvmLight.Messaging.Messenger.Default).As<GalaSoft.MvvmLight.Messaging.IMessenger>();
            // Registered without SingleInstance, so Autofac builds a new instance for each
            // resolve.
            builder.RegisterType<FileSystemService>().As<IFileSystemService>();
            builder.RegisterType<GuidProvider>().As<IGuidProvider>().SingleInstance();
            builder.RegisterType<ThreadControl>().As<IThreadControl>().SingleInstance();
            builder.RegisterType<TimeProvider>().As<ITimeProvider>().SingleInstance();

            // Node, port and connection factories are singletons, so every service shares one set.
            builder.RegisterType<VendorDeviceNodeFactory>().As<IVendorDeviceNodeFactory>().SingleInstance();
            builder.RegisterType<UnknownDeviceNodeFactory>().As<IUnknownDeviceNodeFactory>().SingleInstance();
            builder.RegisterType<DorroZaNodeFactory>().As<IDorroZaNodeFactory>().SingleInstance();
            builder.RegisterType<VendorPortFactory>().As<IVendorPortFactory>().SingleInstance();
            builder.RegisterType<OemPortFactory>().As<IOemPortFactory>().SingleInstance();
            builder.RegisterType<UnknownPortFactory>().As<IUnknownPortFactory>().SingleInstance();
            builder.RegisterType<OemDeviceNodeFactory>().As<IOemDeviceNodeFactory>().SingleInstance();
            builder.RegisterType<PortConnectionFactory>().As<IPortConnectionFactory>().SingleInstance();
            builder.RegisterType<AggregatePortConnectionFactory>().As<IAggregatePortConnectionFactory>().SingleInstance();
            builder.RegisterType<DorroZaConnectionFactory>().As<IDorroZaConnectionFactory>().SingleInstance();
            builder.RegisterType<ConnectionApplicator>().As<IConnectionApplicator>().SingleInstance();
            builder.RegisterType<NetworkTraversalOperations>().As<INetworkTraversalOperations>().SingleInstance();
            builder.RegisterType<DeviceReferenceFactory>().As<IDeviceReferenceFactory>().SingleInstance();
            builder.RegisterType<TaggedNodes>().As<IAttachedObjectConstructorsFactory>().SingleInstance();

            builder.RegisterType<UpdateConnectionsCommandFactory>().As<IUpdateConnectionsCommandFactory>().SingleInstance();
            builder.RegisterType<GetPortsCommandFactory>().As<IGetPortsCommandFactory>().SingleInstance();
            builder.RegisterType<GetConnectionCommandFactory>().As<IGetConnectionCommandFactory>().SingleInstance();
            builder.RegisterType<UpdateDetailsCommandFactory>().As<IUpdateDetailsCommandFactory>().SingleInstance();
            builder.RegisterType<SetAdminPasswordCommandFactory>().As<ISetAdminPasswordCommandFactory>().SingleInstance();
            // Registers every concrete type in the commands assembly whose name ends in
            // "CommandFactory" under all its interfaces. PreserveExistingDefaults keeps the
            // explicit registrations above as the defaults when a scanned type offers the same
            // interface.
            builder.RegisterAssemblyTypes(typeof(UpdateDetailsCommandFactory).Assembly)
                .Where(t => t.Name.EndsWith("CommandFactory") && !t.IsAbstract).AsImplementedInterfaces().PreserveExistingDefaults();

            // Application services are singletons, so state one job leaves in a service is visible
            // to the next call.
            builder.RegisterType<DorroZa.ApplicationServices.Vlan.Service>().As<DorroZa.ApplicationServices.Vlan.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Ports.Ethernet.Service>().As<DorroZa.ApplicationServices.Ports.Ethernet.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Password.Service>().As<DorroZa.ApplicationServices.Password.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Cpu.Service>().As<DorroZa.ApplicationServices.Cpu.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Frnt.Service>().As<DorroZa.ApplicationServices.Frnt.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Rstp.Service>().As<DorroZa.ApplicationServices.Rstp.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.NetworkWideTaskRunner>().As<DorroZa.ApplicationServices.INetworkWideTaskRunner>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.RunningCommands>().As<DorroZa.ApplicationServices.IRunningCommands>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Snmp.Service>().As<DorroZa.ApplicationServices.Snmp.IService>().SingleInstance();
            builder.RegisterType<StatusReporter>().As<IStatusReporter>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Security.Vulnerabilities.Service>().As<DorroZa.ApplicationServices.Security.Vulnerabilities.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Security.PortAccess.Service>().As<DorroZa.ApplicationServices.Security.PortAccess.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Discovery.Service>().As<DorroZa.ApplicationServices.Discovery.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.CommandRunner.BufferedService>().As<ICommandRunnerService>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ProcessStarter>().As<IProcessStarter>().SingleInstance();
            builder.RegisterType<DorroZa.Services.Backup.Service>().As<DorroZa.Services.Backup.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Differ>().As<IDiffer>().SingleInstance();

            // The simulation branch: one simulator, its services forwarded.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Simulator Definitions", definition);
            // One registration serves both interfaces, so they always resolve to the same
            // simulator. It is created on first resolve with the registered vendor and the real
            // time provider.
            builder.Register(ctx => new SimulatorApplication(file, ctx.Resolve<IVendor>(), ctx.Resolve<ITimeProvider>()))
                .As<ISimulatorApplication>().As<ISimulatorServices>().SingleInstance();
            // These registrations carry no SingleInstance. Each resolve reads the property again
            // from the one simulator, so consumers get the simulator's own service objects.
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DeviceScanner).As<DorroZa.Services.IDeviceScanner>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DeviceQuery).As<DorroZa.Services.IDeviceQuery>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().LocalInterface).As<DorroZa.Common.ILocalInterface>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().HighLevelSnmpClient).As<DorroZa.Services.IHighLevelSnmpClient>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().VlanService).As<DorroZa.Services.TaldeVik.Vlan.IVlanService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().FrntService).As<DorroZa.Services.TaldeVik.Frnt.IFrntService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().StpService).As<DorroZa.Services.TaldeVik.Stp.IService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().EthService).As<DorroZa.Services.TaldeVik.Eth.IService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().LinkBreakerOrchestrator).As<ILinkBreakerOrchestrator>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().PortAccess8021XService).As<DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().CpuLimitService).As<DorroZa.Services.TaldeVik.CPU.ICpuLimitService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ManagementScanner).As<DorroZa.Services.TaldeVik.Security.Hardening.Management.IScannerService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ProtocolDisabler).As<DorroZa.Services.TaldeVik.Security.IProtocolDisabler>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().AdminPasswordSetter).As<DorroZa.Services.TaldeVik.Security.IAdminPasswordSetter>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SdMdnsDeviceScanner).As<DorroZa.Services.Discovery.SdMdns.IDeviceScanner>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().InterpreterService).As<DorroZa.Services.Cli.IInterpreterService>();
            builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ConfigService).As<DorroZa.Services.Config.IService>();
            Container = builder.Build();
        }

        /// <summary>
        /// Created by an auto-property initializer, so it exists before the container registrations
        /// that read it.
        /// </summary>
        public AppKit Kit { get; } = new AppKit();

        public IContainer Container { get; }

        /// <summary>
        /// The cast gives jobs the concrete simulator. The first access creates it if nothing has
        /// resolved it yet.
        /// </summary>
        public SimulatorApplication Simulator => (SimulatorApplication)Container.Resolve<ISimulatorApplication>();

        public T Get<T>() => Container.Resolve<T>();

        /// <summary>A temp folder the jobs may write files to.</summary>
        public string Folder => m_folder.Path;

        /// <summary>
        /// Single throws if no device, or more than one, has the id.
        /// </summary>
        public DorroZa.Simulator.Models.Device Device(string id) => Simulator.Topology.Devices.Single(d => d.Id == id);

        /// <summary>
        /// Uses the first interface of the device, so a device with several interfaces is reached
        /// at the first one's address.
        /// </summary>
        public IPAddress AddressOf(string id) => Device(id).Interfaces.First().Address.IpAddress;

        /// <summary>
        /// Job 17 as CVM.UpdateWithIcmp runs it (scan, then SNMP refresh) over the definition's devices.
        /// </summary>
        public IVendorDeviceNode[] Discover()
        {
            // Gathers one address per simulated device and scans them into the kit's network. Wait
            // returns after at most Patience; its result is not checked, so on a timeout the
            // method goes on with whatever nodes exist by then.
            var addresses = Simulator.Topology.Devices.Select(d => AddressOf(d.Id)).ToList();
            Get<DorroZa.ApplicationServices.Discovery.IService>().ScanIcmp(Kit.Network, addresses, CancellationToken.None).Wait(Patience);
            return Kit.Network.Nodes.OfType<IVendorDeviceNode>().OrderBy(n => n.IPAddress.ToString()).ToArray();
        }

        /// <summary>
        /// Matches the project node by the simulated device's address. It throws if no node, or
        /// more than one, has that address.
        /// </summary>
        public IVendorDeviceNode Node(string id) => Kit.Network.Nodes.OfType<IVendorDeviceNode>().Single(n => Equals(n.IPAddress, AddressOf(id)));

        public void Dispose()
        {
            // The container goes first, disposing the simulator and the singletons it built. The
            // kit goes next, and the temp folder is removed last.
            Container.Dispose();
            Kit.Dispose();
            m_folder.Dispose();
        }

        /// <summary>
        /// Stand-in for the GUI's TopologyScreenShotSource (it renders the WPF topology view): a
        /// blank placeholder picture.
        /// </summary>
        public sealed class BlankScreenShot : DorroZa.ApplicationServices.ITopologyScreenShotSource
        {
            /// <summary>
            /// Returns a single zero byte as the picture.
            /// </summary>
            public System.Collections.Generic.IEnumerable<byte> TakeScreenShot() => new byte[] { 0 };

            /// <summary>
            /// The dpi value is ignored.
            /// </summary>
            public System.Collections.Generic.IEnumerable<byte> TakeScreenShot(double dpi) => TakeScreenShot();
        }

        /// <summary>
        /// Stand-in for the GUI's AttachedObjectConstructorsFactoryForPhysicalNetworkNodes (DorroZa.Gui does
        /// not build here): each node gets a TagHolder.
        /// </summary>
        private sealed class TaggedNodes : IAttachedObjectConstructorsFactory
        {
            /// <summary>
            /// The only constructor wraps each node in a TagHolder.
            /// </summary>
            public System.Collections.Generic.IEnumerable<Func<INetworkNode, object>> Create() =>
                new Func<INetworkNode, object>[] { node => new DorroZa.ApplicationServices.Tagging.TagHolder(node) };
        }
    }
}
