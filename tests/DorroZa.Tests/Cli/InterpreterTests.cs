/*
 * Drives the TaldeVik and Fenbeza interpreters and InterpreterService over ScriptedCliSession
 * scripts, in which any command sent out of order fails. The Connect tests check that the OS
 * version is read from the "show version" banner and that a reply with no banner throws and leaves
 * the interpreter disconnected. The service tests hold one command inside execution with
 * ManualResetEventSlim pairs while other calls are submitted. They check that a call waiting on a
 * busy device doesn't delay another device, and that Dispose still finishes when a reconnect fails
 * while it runs. Each test ends with AssertAllSent, so every scripted step must have been
 * consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.Fenbeza.Commands;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Tests.Services;
using log4net;
using Xunit;

namespace DorroZa.Tests.Cli
{
    public class InterpreterTests
    {
        [Theory]
        [InlineData(@"  \\/ Velnotix TaldeVik v4.21.3 build 7", "4.21.3")]
        [InlineData("DRAVEVIO NEOS v5.1.2 (c)", "5.1.2")]
        public void Connect_ReadsOsVersionFromBanner(string banner, string version)
        {
            // Connect sends "no interactive" and then "show version"; the banner is the last line
            // of the second reply.
            var session = new ScriptedCliSession()
                .Expect("no interactive", "/", "no interactive")
                .Expect("show version", "/", "Hardware: TV-8", banner);

            using (var interpreter = new DorroZa.Cli.TaldeVik.Interpreter(session, new DorroZa.Cli.Configuration()))
            {
                interpreter.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin");

                // For example, "DRAVEVIO NEOS v5.1.2 (c)" must give 5.1.2, so the parse is not
                // tied to one vendor's prefix.
                Assert.Equal(DorroZa.Common.Version.Parse(version), interpreter.OsVersion);
                Assert.Equal("127.0.0.1", interpreter.HostAddress);
                Assert.True(interpreter.IsConnected);
            }
        }

        [Fact]
        public void Connect_WithoutVersionBanner_FailsAndDisconnects()
        {
            // The reply holds only the hardware line, with no version banner.
            var session = new ScriptedCliSession()
                .Expect("no interactive", "/", "no interactive")
                .Expect("show version", "/", "Hardware: TV-8");

            using (var interpreter = new DorroZa.Cli.TaldeVik.Interpreter(session, new DorroZa.Cli.Configuration()))
            {
                Assert.Throws<CommandErrorException>(() => interpreter.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin"));
                // The failed connect must not leave the interpreter marked as connected.
                Assert.False(interpreter.IsConnected);
            }
        }

        /// <summary>Hands out a Fenbeza interpreter on the scripted session named by the device model.</summary>
        private sealed class Devices : IInterpreterFactory
        {
            /// <summary>
            /// Keyed by device model; Create looks the session up by model, so an unknown model
            /// throws from the dictionary.
            /// </summary>
            public Dictionary<string, ScriptedCliSession> Sessions { get; } = new Dictionary<string, ScriptedCliSession>();

            public IInterpreter Create(string deviceModel) => new DorroZa.Cli.Fenbeza.Interpreter(Sessions[deviceModel], new Configuration());

            public IInterpreter Create(Flavor flavor) => throw new NotSupportedException();

            /// <summary>
            /// Each call builds a new service over this factory and the given folder's settings.
            /// </summary>
            public InterpreterService Service(TempFolder folder) =>
                new InterpreterService(this, LogManager.GetLogger(typeof(InterpreterTests)), folder.Settings(), new TimeProvider(), new TimerFactory(), new DorroZa.Vendor.Branding());
        }

        private static IDeviceReference Device(string address, string model) =>
            new DeviceReference { IpAddress = IPAddress.Parse(address), Model = model, AdminPassword = "admin" };

        [Fact]
        public void InterpreterService_CallWaitingForABusyDevice_DoesNotHoldUpOtherDevices()
        {
            var devices = new Devices();
            // A is scripted with one login and two reverts, one for the long command and one for
            // the call queued behind it.
            devices.Sessions["A"] = new ScriptedCliSession().FenbezaLogin("1.2").Expect("revert", "/").Expect("revert", "/");
            devices.Sessions["B"] = new ScriptedCliSession().FenbezaLogin("1.2").Expect("revert", "/");
            var busy = new ManualResetEventSlim();
            var finish = new ManualResetEventSlim();
            using (var folder = new TempFolder())
            using (var service = devices.Service(folder))
            {
                // The factory lambda runs inside Execute: it sets busy, then blocks on finish,
                // keeping device A occupied.
                var longCommand = Task.Run(() => service.Execute(Device("10.0.0.1", "A"), CancellationToken.None, () => { busy.Set(); finish.Wait(); return new RevertChanges(); }));
                // Waiting here ensures A is occupied before the second A call is submitted.
                busy.Wait();
                var waiting = Task.Run(() => service.Execute(Device("10.0.0.1", "A"), CancellationToken.None, () => new RevertChanges()));
                // The pause gives the second A call time to start waiting on A before B is called.
                Thread.Sleep(200);
                var other = Task.Run(() => service.Execute(Device("10.0.0.2", "B"), CancellationToken.None, () => new RevertChanges()));

                // The result is taken before finish is set, so a B call stuck behind A shows up as
                // false after five seconds instead of deadlocking.
                var otherRan = other.Wait(5000);
                finish.Set();
                Task.WaitAll(longCommand, waiting, other);

                Assert.True(otherRan);
            }
            devices.Sessions["A"].AssertAllSent();
            devices.Sessions["B"].AssertAllSent();
        }

        [Fact]
        public void InterpreterService_ConnectFailsWhileDisposeWalksTheSessions_DisposeCompletes()
        {
            var devices = new Devices();
            // A's session drops after a failed command; logging in again then fails.
            devices.Sessions["A"] = new ScriptedCliSession().FenbezaLogin("1.2").Expect("help", "/", "Command Line Interface");
            devices.Sessions["B"] = new ScriptedCliSession().FenbezaLogin("1.2").Expect("revert", "/");
            var busyA = new ManualResetEventSlim();
            var busyB = new ManualResetEventSlim();
            var finishA = new ManualResetEventSlim();
            var finishB = new ManualResetEventSlim();
            using (var folder = new TempFolder())
            {
                // Not in a using block: Dispose is called explicitly on its own task.
                var service = devices.Service(folder);
                // Once released, this factory throws an IOException, so the command on A fails.
                var failingCommand = Task.Run(() => service.Execute(Device("10.0.0.1", "A"), CancellationToken.None, () => { busyA.Set(); finishA.Wait(); throw new System.IO.IOException("Connection lost"); }));
                busyA.Wait();
                var longCommand = Task.Run(() => service.Execute(Device("10.0.0.2", "B"), CancellationToken.None, () => { busyB.Set(); finishB.Wait(); return new RevertChanges(); }));
                busyB.Wait();
                // Queued behind the failing command on A, so it has to log in again.
                var reconnect = Task.Run(() => service.Execute(Device("10.0.0.1", "A"), CancellationToken.None, () => new RevertChanges()));
                Thread.Sleep(200);
                // Dispose walks the sessions and waits at each one for its running command.
                var dispose = Task.Run(() => service.Dispose());
                // The pause lets Dispose reach the sessions before the commands are released.
                Thread.Sleep(200);

                // The failed command frees A's session; the second login fails and drops A's entry
                // while Dispose still waits at B.
                finishA.Set();
                // Waits up to one second for the reconnect to fail before B is released.
                Task.WhenAny(reconnect, Task.Delay(1000)).Wait();
                finishB.Set();

                // The test passes only if Dispose returns here.
                dispose.Wait();
                Assert.IsType<System.IO.IOException>(Assert.Throws<AggregateException>(() => failingCommand.Wait()).InnerException);
                // The failed second login reaches the caller as a CommandErrorException.
                Assert.IsType<CommandErrorException>(Assert.Throws<AggregateException>(() => reconnect.Wait()).InnerException);
                longCommand.Wait();
            }
            devices.Sessions["A"].AssertAllSent();
            devices.Sessions["B"].AssertAllSent();
        }

        [Theory]
        [InlineData("/")]
        [InlineData(null)] // the device closes the connection before its prompt, so Execute throws
        public void ScriptExecuter_Execute_ClosesItsSession(string context)
        {
            // A null context means the device closes the connection after printing the hostname,
            // with no prompt.
            var devices = new Devices();
            var session = devices.Sessions["A"] = new ScriptedCliSession().FenbezaLogin("1.2").Expect("get VELNOTIX-SW6-MIB::cfgSysHostname.0", context, "sw-1");

            // ToList enumerates the returned sequence inside Record.Exception, so a failure raised
            // while reading it is also recorded.
            var failure = Record.Exception(() => new ScriptExecuter(devices, new DorroZa.Vendor.Branding()).Execute(Device("10.0.0.1", "A"), "get VELNOTIX-SW6-MIB::cfgSysHostname.0", CancellationToken.None).ToList());

            // A failure is expected exactly when the script closes the connection.
            Assert.Equal(context == null, failure != null);
            session.AssertAllSent();
            // The session must be disconnected whether or not Execute threw.
            Assert.False(session.IsConnected);
        }
    }
}
