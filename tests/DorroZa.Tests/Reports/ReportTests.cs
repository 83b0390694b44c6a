/*
 * Runs report generation end to end against simulated devices. Each test loads a simulator
 * definition and builds an Autofac container with the services the reports need. It then discovers
 * and reads the devices into the AppKit's network, runs a registered report and inspects the
 * outcome. Open must create the simulator before Container runs, because the container registers
 * objects taken from m_simulator. The PPP test needs neither.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Reports;
using DorroZa.Reports.Common;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Simulator;
using DorroZa.Tests.ApplicationServices;
using DorroZa.Tests.Services;
using log4net;
using VendorBranding;
using Xunit;

namespace DorroZa.Tests.Reports
{
    /// <summary>
    /// Runs the reports the way the program does: Registry hands them to the reports service,
    /// which resolves each engine from the container; the devices are answered by the simulator.
    /// </summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// Upper bound for each asynchronous step. Wait returns false on timeout, and the asserts
        /// turn that into a failure instead of a hang.
        /// </summary>
        private static readonly TimeSpan s_patience = TimeSpan.FromSeconds(30);
        private readonly AppKit m_kit = new AppKit();
        private readonly TempFolder m_folder = new TempFolder();
        private SimulatorApplication m_simulator;
        private IContainer m_container;

        private void Open(string definition)
        {
            // Definitions are read from the "Simulator Definitions" folder next to the test
            // binaries.
            m_simulator = new SimulatorApplication(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Simulator Definitions", definition), m_kit.Vendor, new TimeProvider());
            m_container = Container();
            // The devices are found and read as the user would before reporting: an ICMP scan,
            // then an SNMP refresh.
            var addresses = m_simulator.Topology.Devices.Select(d => d.Interfaces.First().Address.IpAddress);
            // The ICMP scan adds the devices to the kit's network, and the SNMP refresh then reads
            // them, so the scan must come first.
            Assert.True(m_container.Resolve<DorroZa.ApplicationServices.Discovery.IService>().ScanIcmp(m_kit.Network, addresses, CancellationToken.None).Wait(s_patience));
            Assert.True(m_container.Resolve<DorroZa.ApplicationServices.Snmp.IService>().Refresh(m_kit.Network, CancellationToken.None).Wait(s_patience));
        }

        public void Dispose()
        {
            // m_container stays null when a test never calls Open, hence the null-conditional
            // call.
            m_container?.Dispose();
            m_folder.Dispose();
            m_kit.Dispose();
        }

        /// <summary>
        /// The registrations of ViewModelLocator's simulation branch that the report engines and
        /// the SNMP refresh need.
        /// </summary>
        private IContainer Container()
        {
            var builder = new ContainerBuilder();
            // The container holds this test's project, folder and simulator as fixed instances, so
            // each test builds its own container.
            builder.RegisterInstance(new GlobalState { CurrentlyOpenProject = m_kit.Project }).As<IGlobalState>();
            builder.RegisterInstance(new InlineUiThread()).As<IUIThreadSynchronizer>();
            builder.RegisterInstance(m_kit.Vendor).As<IVendor>();
            builder.RegisterInstance(LogManager.GetLogger(typeof(ReportTests))).As<ILog>();
            builder.RegisterInstance(GalaSoft.MvvmLight.Messaging.Messenger.Default).As<GalaSoft.MvvmLight.Messaging.IMessenger>();
            builder.RegisterInstance(m_folder.Settings()).As<DorroZa.DataAccess.Settings.IAppSettings>();
            builder.RegisterInstance(new PlainPictures()).As<IEngineServices>();
            builder.RegisterInstance(new TaggedNodes()).As<IAttachedObjectConstructorsFactory>();
            builder.RegisterType<TimeProvider>().As<ITimeProvider>();
            builder.RegisterType<GuidProvider>().As<IGuidProvider>();
            // These services are single instances, so the scan, the refresh and the report share
            // the same state.
            builder.RegisterType<RunningCommands>().As<IRunningCommands>().SingleInstance();
            builder.RegisterType<StatusReporter>().As<IStatusReporter>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.CommandRunner.BufferedService>().As<ICommandRunnerService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Snmp.Service>().As<DorroZa.ApplicationServices.Snmp.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Discovery.Service>().As<DorroZa.ApplicationServices.Discovery.IService>().SingleInstance();
            builder.RegisterType<DeviceReferenceFactory>().As<IDeviceReferenceFactory>();
            builder.RegisterType<ConnectionApplicator>().As<IConnectionApplicator>();
            // Every concrete type whose name ends in Factory in these two assemblies is registered
            // under all of its interfaces, so the engines can resolve any of them.
            builder.RegisterAssemblyTypes(typeof(VendorPortFactory).Assembly, typeof(UpdateDetailsCommandFactory).Assembly)
                .Where(t => t.Name.EndsWith("Factory") && !t.IsAbstract).AsImplementedInterfaces();
            // All device-facing services come from the simulator built in Open.
            builder.RegisterInstance(m_simulator.InterpreterService).As<IInterpreterService>();
            builder.RegisterInstance(m_simulator.DeviceQuery).As<IDeviceQuery>();
            builder.RegisterInstance(m_simulator.DeviceScanner).As<IDeviceScanner>();
            builder.RegisterInstance(m_simulator.HighLevelSnmpClient).As<IHighLevelSnmpClient>();
            builder.RegisterInstance(m_simulator.LocalInterface).As<ILocalInterface>();
            builder.RegisterInstance(m_simulator.SdMdnsDeviceScanner).As<DorroZa.Services.Discovery.SdMdns.IDeviceScanner>();
            return builder.Build();
        }

        /// <summary>
        /// Each row names a simulator definition, the report to run and the text lines that must
        /// appear in the PDF.
        /// </summary>
        [Theory]
        [InlineData("Mixed vendors.xml", "Deployment", "Hostname: redfox-1", "TrapHostAddresses: 198.18.1.200", "UntaggedPorts: 1-4")]
        [InlineData("TaldeVik FRNT ring.xml", "Security Status", "UnsupportedDevices:", "Hostname: redfox-1", "Hostname: wolverine-1", "SerialNumber: SIM-0103", "WriteCommunity: private", "[0]: 192.168.2.203/24")]
        public void Report_is_saved_as_a_pdf_with_the_simulated_devices_data(string definition, string reportName, params string[] expectedLines)
        {
            Open(definition);
            var service = new DorroZa.ApplicationServices.Reports.Service(m_container);
            // Registration fills AvailableReports, which the test then searches by name.
            Registry.RegisterReports(service);
            var progress = new List<string>();
            var path = Path.Combine(m_folder.Path, "report.pdf");

            // progress.Add records each progress message in order; the first message is checked at
            // the end.
            var run = service.Run(service.AvailableReports.Single(r => r.Name == reportName), progress.Add, CancellationToken.None);
            Assert.True(run.Wait(s_patience));
            var result = run.Result;
            result.SavePdfTo(path);

            var pdf = File.ReadAllText(path);
            Assert.StartsWith("%PDF-", pdf);
            // Text strings in a PDF are written inside parentheses. Appending ')' therefore also
            // proves that the expected line ends exactly there.
            Assert.All(expectedLines, line => Assert.Contains(line + ")", pdf));
            Assert.Equal("Building object model.", progress.First());
        }

        [Fact]
        public void Report_of_a_project_without_devices_is_refused()
        {
            // Devices are discovered first and then all removed, so the report sees a project with
            // no devices.
            Open("Mixed vendors.xml");
            var service = new DorroZa.ApplicationServices.Reports.Service(m_container);
            Registry.RegisterReports(service);
            // ToArray takes a copy first, so the loop does not enumerate Nodes while removing from
            // it.
            foreach (var node in m_kit.Network.Nodes.ToArray())
                m_kit.Network.RemoveNode(node);

            // Wait wraps the failure in an AggregateException; the report's own exception is its
            // inner exception.
            var error = Assert.Throws<AggregateException>(() => service.Run(service.AvailableReports.First(), _ => { }, CancellationToken.None).Wait());

            Assert.Equal("No devices have been deployed.", Assert.IsType<ReportGenerationException>(error.InnerException).Message);
        }

        [Fact]
        public void Ppp_link_with_pap_and_chap_is_not_reported_as_ms_chap()
        {
            // AuthProtocol is combined as flags. With Pap and Chap both set, the text must list
            // exactly these two, CHAP first.
            var settings = new DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp.PppLinkSettings
            {
                AuthProtocol = DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp.AuthProtocol.Pap | DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp.AuthProtocol.Chap
            };

            Assert.Equal("CHAP, PAP", settings.AuthProtocolAsString);
        }

        /// <summary>
        /// Stands in for EngineServices, whose device icons and topology screenshot are drawn by
        /// WPF: the report gets no pictures.
        /// </summary>
        private sealed class PlainPictures : IEngineServices
        {
            /// <summary>
            /// Null images leave the report without device icons or a topology picture.
            /// </summary>
            public Image LookupDeviceImage(IDeviceNode device) => null;
            public Image GetTopologyImage() => null;
        }

        /// <summary>
        /// Gives every node a TagHolder, as the GUI's attached-object factory does.
        /// </summary>
        private sealed class TaggedNodes : IAttachedObjectConstructorsFactory
        {
            /// <summary>
            /// Each node gets exactly one attached object, a TagHolder built for that node.
            /// </summary>
            public IEnumerable<Func<INetworkNode, object>> Create() => new Func<INetworkNode, object>[] { node => new TagHolder(node) };
        }
    }
}
