/*
 * Drives each device-changing command end to end against one in-process double, m_device, which
 * implements every device-facing service the commands and application services call. Each test
 * sets the double to refuse an address or a hardening step. It then runs the command through
 * m_runner, or through the application service that creates it, and waits at most Patience.
 * Finally it checks the task's outcome, what the double recorded, and the node's OperationStatus
 * and addresses. xUnit makes a fresh instance per test, so each test has its own kit, temp folder
 * and double, and Dispose releases the kit and folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.CommandRunner;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.Security;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;
using DorroZa.Tests.ApplicationServices;
using DorroZa.Tests.Services;
using log4net;
using Xunit;
using PasswordService = DorroZa.ApplicationServices.Password.Service;
using DevicePassword = DorroZa.ApplicationServices.Password.DevicePassword;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Commands
{
    /// <summary>
    /// The device-changing commands (passwords, hardening, routing, firmware, basic setup, 802.1X,
    /// tech support) run by the application's command runner, and where there is one through the
    /// application service that starts them; the device side is a small double that can refuse.
    /// </summary>
    public class DeviceCommandTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every wait on a command task, so a command that hangs fails its
        /// assertion instead of blocking the test run.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
        private static readonly ILog s_log = LogManager.GetLogger(typeof(DeviceCommandTests));
        private readonly AppKit m_kit = new AppKit();
        private readonly TempFolder m_folder = new TempFolder();
        /// <summary>
        /// Command runner shared by the tests of one instance; its settings come from the per-test
        /// temp folder, so what it writes goes away with Dispose.
        /// </summary>
        private readonly BufferedService m_runner;
        /// <summary>
        /// One double serves every service interface; its RefuseAt and RefusedStep settings and its
        /// recordings belong to the current test only.
        /// </summary>
        private readonly Device m_device = new Device();
        private readonly IVendorDeviceNode m_switch;

        public DeviceCommandTests()
        {
            m_runner = new BufferedService(new InlineUiThread(), m_folder.Settings(), new RunningCommands(), s_log);
            m_switch = m_kit.AddDevice("10.0.0.5", "sw1");
        }

        public void Dispose()
        {
            m_kit.Dispose();
            m_folder.Dispose();
        }

        [Fact]
        public void Admin_password_is_stored_only_on_the_devices_that_took_it()
        {
            // A second node that the double refuses, with a known old password so the test can
            // show it was left alone.
            var refusing = m_kit.AddDevice("10.0.0.6", "sw2");
            m_device.RefuseAt = refusing.IPAddress;
            refusing.AdminPassword = "old";
            var service = new PasswordService(m_runner, new SetAdminPasswordCommandFactory(m_device, new DeviceReferenceFactory()), new InlineUiThread());

            var set = service.SetPasswords(new[] { new DevicePassword(m_switch, "n3w-Secret"), new DevicePassword(refusing, "n3w-Secret") });

            Assert.True(set.Wait(Patience));
            // The result is false, not a fault: one refusal makes the whole result false, while
            // the change on the device that accepted is still kept on its node.
            Assert.False(set.Result);
            Assert.Equal("n3w-Secret", m_switch.AdminPassword);
            Assert.Equal("n3w-Secret", m_device.Passwords[IPAddress.Parse("10.0.0.5")]);
            Assert.Equal("old", refusing.AdminPassword);
            Assert.Equal("Failed to set admin password on 10.0.0.6: refused", refusing.OperationStatus);
        }

        /// <summary>
        /// RefusedStep picks which hardening step the double refuses. Traced: null refuses nothing
        /// and both steps run; "protocols" fails first, so neither step passed; "password" fails
        /// after the protocols were disabled, so only ProtocolDisableStepPassed is true. The rows
        /// therefore also fix the order: protocols are disabled before the password is set.
        /// </summary>
        [Theory]
        [InlineData(null, false, false, null)]
        [InlineData("protocols", false, false, "protocols refused")]
        [InlineData("password", true, false, "password refused")]
        public void Management_policy_reports_how_far_it_got_on_a_refusing_device(string refusedStep, bool protocolsPassed, bool passwordPassed, string error)
        {
            m_device.RefusedStep = refusedStep;
            // m_device is passed in several places because it implements every device-facing
            // interface this service takes.
            var service = new DorroZa.ApplicationServices.Security.Vulnerabilities.Service(s_log, m_device, m_runner,
                new DeviceReferenceFactory(), new StatusReporter(new InlineUiThread()), m_device, m_device);
            var policy = new ManagementPolicy(true, "n3w-Secret", new[] { InsecureProtocol.Telnet, InsecureProtocol.Http });

            var apply = service.SetManagementPolicies(new Dictionary<IVendorDeviceNode, ManagementPolicy> { { m_switch, policy } });

            Assert.True(apply.Wait(Patience));
            var result = apply.Result[m_switch];
            // Success and error results both carry back the very policy object that was requested,
            // checked by reference.
            Assert.Same(policy, result.ManagementPolicy);
            if (error == null)
            {
                Assert.IsType<SetManagementPolicySuccessResult>(result);
                Assert.Equal(new[] { InsecureProtocol.Telnet, InsecureProtocol.Http }, m_device.Disabled.ToArray());
                Assert.Equal("n3w-Secret", m_device.Passwords[m_switch.IPAddress]);
                return;
            }
            var failure = Assert.IsType<SetManagementPolicyErrorResult>(result);
            Assert.Equal(error, failure.ErrorMessage);
            Assert.Equal(protocolsPassed, failure.ProtocolDisableStepPassed);
            Assert.Equal(passwordPassed, failure.AdminPasswordStepPassed);
            // The device's error text reaches the node's status behind a fixed prefix, e.g.
            // "Failed to apply management policies on device: protocols refused".
            Assert.Equal("Failed to apply management policies on device: " + error, m_switch.OperationStatus);
        }

        [Fact]
        public void Routing_authentication_is_sent_only_where_a_protocol_runs_and_a_refusal_is_an_error_result()
        {
            var quiet = m_kit.AddDevice("10.0.0.6", "sw2");
            // The switch runs RIP but is refused; the second node runs no protocol.
            // RouterSettingsSent stays empty: the refused call throws before recording, and the
            // node with every protocol off never reaches SetSettings yet still counts as a
            // success.
            m_device.RefuseAt = m_switch.IPAddress;
            var service = new DorroZa.ApplicationServices.Security.Routing.Service(s_log, m_device, m_runner,
                new DeviceReferenceFactory(), new StatusReporter(new InlineUiThread()));
            var ripOn = new RouterSettings { RipSettings = new RipSettings { IsEnabled = true }, OspfSettings = new OspfSettings() };
            var allOff = new RouterSettings { RipSettings = new RipSettings(), OspfSettings = new OspfSettings() };

            var apply = service.SetProtocols(new Dictionary<IVendorDeviceNode, RouterSettings> { { m_switch, ripOn }, { quiet, allOff } });

            Assert.True(apply.Wait(Patience));
            // The error result carries the bare device message, while the status line adds the MD5
            // prefix.
            Assert.Equal("refused", Assert.IsType<SetDeviceRoutingProtocolErrorResult>(apply.Result[m_switch]).ErrorMessage);
            Assert.Equal("Failed to set MD5 authentication: refused", m_switch.OperationStatus);
            Assert.IsType<SetDeviceRoutingProtocolSuccessResult>(apply.Result[quiet]);
            Assert.Equal("MD5 authentication applied", quiet.OperationStatus);
            Assert.Empty(m_device.RouterSettingsSent);
        }

        [Theory]
        [InlineData("5.1.0", false, "5x ftp://127.0.0.1/fw.bin primary=True")]
        [InlineData("5.1.0", true, "5x ftp://127.0.0.1/fw.bin primary=False")]
        [InlineData("4.16.0", true, "4x https://10.0.0.5/ fw.bin secondary=True")]
        public void Ftp_upgrade_goes_to_the_service_of_the_devices_firmware_generation(string firmware, bool secondary, string expected)
        {
            m_switch.FirmwareVersion = Version.Parse(firmware);

            // Built with CancellationToken.None, so only the firmware version decides the path
            // taken.
            var upgrade = m_runner.RunCommand(m_switch, FtpUpgrades().Create(m_switch, new FirmwareFile("fw.bin", "fw.bin", null), secondary, "127.0.0.1", CancellationToken.None));

            Assert.True(upgrade.Wait(Patience));
            Assert.Equal(expected, m_device.Upgrades.Single());
            Assert.Equal("Firmware upgrade finished.", m_switch.OperationStatus);
        }

        [Fact]
        public void Refused_ftp_upgrade_faults_with_the_devices_error_and_a_cancelled_one_leaves_the_status()
        {
            // Firmware 5.1.0 is needed here because only the double's 5x upgrade checks RefuseAt;
            // its 4x upgrade always succeeds.
            m_switch.FirmwareVersion = Version.Parse("5.1.0");
            m_device.RefuseAt = m_switch.IPAddress;

            var refused = m_runner.RunCommand(m_switch, FtpUpgrades().Create(m_switch, new FirmwareFile("fw.bin", "fw.bin", null), false, "srv", CancellationToken.None));

            // The command lets the device's InvalidOperationException fault its task, so Wait
            // wraps it in an AggregateException; the same message also lands in the status.
            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => refused.Wait(Patience)).InnerException);
            Assert.Equal("Firmware upgrade failed: refused", m_switch.OperationStatus);

            m_device.RefuseAt = null;
            m_switch.OperationStatus = "before";
            // The token is already cancelled, so at the latest the double's
            // ThrowIfCancellationRequested stops the upgrade before any work; the task ends
            // Canceled and the status set just before is kept, so cancellation writes no failure
            // text.
            var cancelled = m_runner.RunCommand(m_switch, FtpUpgrades().Create(m_switch, new FirmwareFile("fw.bin", "fw.bin", null), false, "srv", new CancellationToken(true)));

            Assert.Throws<AggregateException>(() => cancelled.Wait(Patience));
            Assert.True(cancelled.IsCanceled);
            Assert.Equal("before", m_switch.OperationStatus);
        }

        [Theory]
        [InlineData("Talrono", true)]
        [InlineData("Talrono", false)]
        [InlineData("Fenbeza", true)]
        [InlineData("Fenbeza", false)]
        public void Basic_setup_moves_the_node_to_the_new_address_only_when_the_device_takes_it(string family, bool accepts)
        {
            if (!accepts)
                m_device.RefuseAt = m_switch.IPAddress;
            var address = IPAddress.Parse("10.0.0.9");
            var netmask = IPAddress.Parse("255.255.0.0");
            // Talrono's factory takes the address and netmask only; Fenbeza's also takes a
            // hostname, a location and a gateway, here "sw9", an empty string and null. Both are
            // typed as ICommand so one runner call covers them.
            var setup = family == "Talrono"
                ? (ICommand)new DorroZa.Commands.Talrono.BasicSetupCommandFactory(s_log, m_device, new DeviceReferenceFactory(), new ThreadControl()).Create(m_switch, address, netmask)
                : new DorroZa.Commands.Fenbeza.BasicSetupCommandFactory(m_device, s_log, new DeviceReferenceFactory()).Create(m_switch, address, netmask, "sw9", "", null);

            // Wait returns true in the refused rows too: a failed address change completes the
            // task and is reported through IsSuccessful and the status, not as a fault.
            Assert.True(m_runner.RunCommand(m_switch, setup).Wait(Patience));

            Assert.Equal(accepts ? "10.0.0.9" : "10.0.0.5", m_switch.IPAddress.ToString());
            // Each family has its own IBasicSetupCommand interface; the as-cast tries Talrono's,
            // and a null there falls back to Fenbeza's.
            Assert.Equal(accepts, (setup as DorroZa.Commands.Talrono.IBasicSetupCommand)?.IsSuccessful ?? ((DorroZa.Commands.Fenbeza.IBasicSetupCommand)setup).IsSuccessful);
            if (accepts)
            {
                Assert.Equal("10.0.0.9/16", m_device.Addresses[IPAddress.Parse("10.0.0.5")]);
                Assert.Equal("255.255.0.0", m_switch.Netmask.ToString());
            }
            else
            {
                Assert.StartsWith("Could not change IP address from 10.0.0.5 to 10.0.0.9", m_switch.OperationStatus);
            }
        }

        [Fact]
        public void Refused_8021x_write_faults_and_is_shown_on_the_device()
        {
            m_device.RefuseAt = m_switch.IPAddress;
            var service = new DorroZa.ApplicationServices.Security.PortAccess.Service(s_log, m_device, m_runner,
                new DeviceReferenceFactory(), new StatusReporter(new InlineUiThread()));

            var write = service.Set8021XSettings(new Dictionary<IVendorDeviceNode, DorroZa.Services.TaldeVik.Security.PortAccess8021x.Settings>
                { { m_switch, new DorroZa.Services.TaldeVik.Security.PortAccess8021x.Settings() } });

            // Unlike basic setup, a refused 802.1X write faults the task with the device's
            // exception as well as setting the status.
            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => write.Wait(Patience)).InnerException);
            Assert.Equal("Failed to write 802.1x settings: refused", m_switch.OperationStatus);
        }

        [Fact]
        public void Refused_tech_support_download_is_shown_on_the_device_without_faulting()
        {
            m_device.RefuseAt = m_switch.IPAddress;

            var download = m_runner.RunCommand(m_switch, new TechSupportDownloadCommand(m_switch, m_device, s_log, "support.tgz", CancellationToken.None));

            // The download is recorded before the refusal check, so Downloads holds the node's
            // https URI although the command failed; the failure shows only as status text, and
            // the task completes normally.
            Assert.True(download.Wait(Patience));
            Assert.Equal("Download failed (refused)", m_switch.OperationStatus);
            Assert.Equal("https://10.0.0.5/", m_device.Downloads.Single());
        }

        /// <summary>
        /// A new factory per call, with m_device serving as both firmware services; rows above show
        /// the command choosing the 4x or 5x one from the node's firmware version.
        /// </summary>
        private DorroZa.Commands.TaldeVik.FirmwareUpgradeViaFtpCommandFactory FtpUpgrades() =>
            new DorroZa.Commands.TaldeVik.FirmwareUpgradeViaFtpCommandFactory(m_device, m_device, new DeviceReferenceFactory());

        /// <summary>
        /// The device side of every service the commands call. It refuses whatever is sent to
        /// RefuseAt, or the one hardening step named by RefusedStep, and records what it took.
        /// </summary>
        private sealed class Device : IAdminPasswordSetter, IProtocolDisabler, IScannerService, IRouterDeviceService,
            ITaldeVik4XFirmwareService, ITaldeVik5XFirmwareService, DorroZa.Services.Talrono.IAddressService,
            DorroZa.Services.Fenbeza.IBasicSetupService, DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService, IDeviceTechSupport
        {
            /// <summary>
            /// Node address whose calls all throw "refused"; null refuses no address.
            /// </summary>
            public IPAddress RefuseAt { get; set; }
            /// <summary>
            /// Name of the one hardening step to refuse, "protocols" or "password" as passed by
            /// DisableProtocols and SetPassword; calls that pass no step name are never refused by
            /// it.
            /// </summary>
            public string RefusedStep { get; set; }
            public Dictionary<IPAddress, string> Passwords { get; } = new Dictionary<IPAddress, string>();
            public List<InsecureProtocol> Disabled { get; } = new List<InsecureProtocol>();
            public List<RouterSettings> RouterSettingsSent { get; } = new List<RouterSettings>();
            public List<string> Upgrades { get; } = new List<string>();
            public Dictionary<IPAddress, string> Addresses { get; } = new Dictionary<IPAddress, string>();
            public List<string> Downloads { get; } = new List<string>();

            /// <summary>
            /// Shared refusal check. The address test runs first, so a refused address throws
            /// "refused" whatever the step; otherwise only a matching step name throws, as
            /// "&lt;step&gt; refused". Static Equals is used so that a null RefuseAt simply matches
            /// nothing.
            /// </summary>
            private void Answer(IPAddress address, string step = null)
            {
                if (Equals(address, RefuseAt))
                    throw new InvalidOperationException("refused");
                if (step != null && step == RefusedStep)
                    throw new InvalidOperationException(step + " refused");
            }

            /// <summary>
            /// Records the password only after the check passes, so a refused node never appears in
            /// Passwords.
            /// </summary>
            public void SetPassword(IDeviceReference deviceReference, string password, CancellationToken cancellationToken)
            {
                Answer(deviceReference.IpAddress, "password");
                Passwords[deviceReference.IpAddress] = password;
            }

            public void DisableProtocols(IDeviceReference deviceReference, IEnumerable<InsecureProtocol> insecureProtocols, CancellationToken cancellationToken)
            {
                Answer(deviceReference.IpAddress, "protocols");
                Disabled.AddRange(insecureProtocols);
            }

            /// <summary>
            /// Scanning, router reads and 802.1X reads are not used by these commands; they throw
            /// so that any call surfaces as a failure.
            /// </summary>
            public DeviceVulnerabilityBase ScanDevice(IDeviceReference deviceReference, CancellationToken cancellationToken) => throw new NotSupportedException();

            public RouterSettings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken) => throw new NotSupportedException();

            /// <summary>
            /// Records settings only when the check passes, so RouterSettingsSent lists just the
            /// accepted writes.
            /// </summary>
            public void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, RouterSettings routerSettings)
            {
                Answer(deviceReference.IpAddress);
                RouterSettingsSent.Add(routerSettings);
            }

            /// <summary>
            /// The 4x upgrade never consults RefuseAt or the token and completes at once; it only
            /// records the URI, file name and secondary flag that the command passed.
            /// </summary>
            public Task Upgrade(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, CancellationToken cancellationToken)
            {
                Upgrades.Add($"4x {uri} {firmwareFile.Name} secondary={secondary}");
                return Task.FromResult(0);
            }

            public Task UpgradeWithObserver(Uri uri, FirmwareFile firmwareFile, string server, bool secondary, bool upload, string adminPassword, Action<long, long> uploadCallback, CancellationToken cancellationToken) =>
                throw new NotSupportedException();

            /// <summary>
            /// The 5x upgrade checks the token synchronously, so a pre-cancelled token throws
            /// before any task exists; the refusal check runs inside Task.Run, so a refusal arrives
            /// as a faulted task.
            /// </summary>
            public Task Upgrade(IDeviceReference deviceReference, Uri firmwareLocation, bool primary, CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return Task.Run(() =>
                {
                    Answer(deviceReference.IpAddress);
                    Upgrades.Add($"5x {firmwareLocation} primary={primary}");
                });
            }

            /// <summary>
            /// Both address setters key the result by the node's old address and store it as CIDR
            /// text, so a test can check what the device was told even after the node has moved.
            /// </summary>
            public Task SetAddressAsync(IDeviceReference device, IPAddress newIPAddress, IPAddress newNetmask, CancellationToken cancellationToken) =>
                Task.Run(() =>
                {
                    Answer(device.IpAddress);
                    Addresses[device.IpAddress] = new CidrAddress(newIPAddress, newNetmask).ToString();
                });

            public Task Set(IDeviceReference device, CidrAddress newAddress, string hostname, string location, IPAddress defaultGateway, CancellationToken cancellationToken) =>
                Task.Run(() =>
                {
                    Answer(device.IpAddress);
                    Addresses[device.IpAddress] = newAddress.ToString();
                });

            DorroZa.Services.TaldeVik.Security.PortAccess8021x.Settings DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService.GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken) =>
                throw new NotSupportedException();

            /// <summary>
            /// The 802.1X write only runs the refusal check; nothing is recorded.
            /// </summary>
            public void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, DorroZa.Services.TaldeVik.Security.PortAccess8021x.Settings settings) =>
                Answer(deviceReference.IpAddress);

            /// <summary>
            /// Records the URI before checking, and checks the host parsed from that URI rather
            /// than a device reference, so refusal depends on the address the command put into the
            /// download URI.
            /// </summary>
            public void Download(Uri uri, string adminPassword, string targetPath, CancellationToken cancellationToken)
            {
                Downloads.Add(uri.ToString());
                Answer(IPAddress.Parse(uri.Host));
            }
        }
    }
}
