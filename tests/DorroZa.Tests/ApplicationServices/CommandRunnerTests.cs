/*
 * Tests a buffered command runner through four scenarios: a VLAN read routed through it, a failing
 * command and a cancelled one queued under one context, generic commands run again after a handled
 * failure, and CancelAll meeting refused and buffered commands. Each test gets a fresh AppKit,
 * TempFolder and RunningCommands, and the runner is built over the folder's settings and that same
 * RunningCommands, so a test can check afterwards that nothing is left registered. Every wait is
 * bounded by Patience, so a runner that hangs fails the assertion instead of blocking the test
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.CommandRunner;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Vlan;
using DorroZa.Tests.Services;
using log4net;
using Xunit;
using VlanService = DorroZa.ApplicationServices.Vlan.Service;

namespace DorroZa.Tests.ApplicationServices
{
    public class CommandRunnerTests : IDisposable
    {
        /// <summary>
        /// Task.Wait(Patience) returns false on timeout, so wrapping it in Assert.True turns a hang
        /// into a failure after ten seconds.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
        private readonly AppKit m_kit = new AppKit();
        private readonly TempFolder m_folder = new TempFolder();
        /// <summary>
        /// The runner receives this same instance, which lets a test read CurrentRunningCommands
        /// after the commands have finished.
        /// </summary>
        private readonly RunningCommands m_running = new RunningCommands();
        private readonly BufferedService m_runner;

        public CommandRunnerTests()
        {
            m_runner = new BufferedService(new InlineUiThread(), m_folder.Settings(), m_running, LogManager.GetLogger(typeof(CommandRunnerTests)));
        }

        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so the kit and
        /// folder last exactly one test.
        /// </summary>
        public void Dispose()
        {
            m_kit.Dispose();
            m_folder.Dispose();
        }

        [Fact]
        public void VlanReadHandsTheDevicesConfigurationBackAndShowsAFailureOnTheDevice()
        {
            var device = m_kit.AddDevice("10.0.0.5");
            var vlanDevice = new VlanDevice();
            // Reads go through m_runner, but the device side is the VlanDevice double, so the test
            // decides both the returned configuration and any failure.
            var service = new VlanService(new DeviceReferenceFactory(), m_runner, vlanDevice, LogManager.GetLogger(typeof(CommandRunnerTests)));

            var read = service.GetConfiguration(device, CancellationToken.None);

            Assert.True(read.Wait(Patience));
            // Same rather than Equal: the object the device returned must reach the caller
            // unchanged.
            Assert.Same(vlanDevice.Configuration, read.Result);
            // Checks that the reference handed to the device carries the address the kit device
            // was added with.
            Assert.Equal(device.IPAddress, vlanDevice.AskedFor.IpAddress);

            // Setting Failure makes the double throw on its next GetConfiguration call.
            vlanDevice.Failure = new InvalidOperationException("no answer");
            var failed = service.GetConfiguration(device, CancellationToken.None);

            // Task.Wait wraps the fault in an AggregateException; its inner exception must be the
            // device's own type.
            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => failed.Wait(Patience)).InnerException);
            // The status text is the prefix followed by the exception's message, here "no answer".
            Assert.Equal("Failed to read VLAN configuration: no answer", device.OperationStatus);
        }

        [Fact]
        public void AFailingCommandLeavesTheQueueRunningAndACancelledOneReadsAsCancelled()
        {
            // All three commands share this one context object, which IsIdle later checks.
            var context = new object();
            // The cast selects the Action<ICommandStatusReporter> form of the execute parameter
            // for a lambda that only throws.
            var failing = m_runner.RunCommand(context, new GenericCommand(execute: (Action<ICommandStatusReporter>)(r => throw new InvalidOperationException("broken"))));
            var next = m_runner.RunCommand(context, new Answer(CancellationToken.None));
            // new CancellationToken(true) is already cancelled, so Answer stops in DoExecute
            // before it returns 42.
            var cancelled = m_runner.RunCommand(context, new Answer(new CancellationToken(true)));

            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => failing.Wait(Patience)).InnerException);
            Assert.True(next.Wait(Patience));
            Assert.Equal(42, next.Result);
            Assert.Throws<AggregateException>(() => cancelled.Wait(Patience));
            // The task must end as canceled, not as faulted, even though Wait throws in both
            // cases.
            Assert.True(cancelled.IsCanceled);
            Assert.True(m_runner.IsIdle(context));
            Assert.Empty(m_running.CurrentRunningCommands);
        }

        [Fact]
        public void ACommandRunAgainAfterAHandledFailureAppliesTheNewResult()
        {
            // Both lambdas capture this local, so setting it to false later changes what the same
            // command objects do on their second run.
            var fail = true;
            var results = new List<string>();
            var generic = new GenericCommand<int>(execute: (Func<ICommandStatusReporter, int>)(r => fail ? throw new InvalidOperationException("broken") : 42),
                apply: n => results.Add(n.ToString()), exception: e => results.Add(e.Message));
            var plain = new GenericCommand(execute: (Action<ICommandStatusReporter>)(r => { if (fail) throw new InvalidOperationException("broken"); }),
                apply: () => results.Add("applied"), exception: e => results.Add(e.Message));

            // Wait returns true even though execute throws: with an exception callback, the test
            // expects the task to complete rather than fault.
            Assert.True(m_runner.RunCommand(new object(), generic).Wait(Patience));
            Assert.True(m_runner.RunCommand(new object(), plain).Wait(Patience));
            fail = false;
            Assert.True(m_runner.RunCommand(new object(), generic).Wait(Patience));
            Assert.True(m_runner.RunCommand(new object(), plain).Wait(Patience));

            // Trace: the two failing runs each record "broken", then generic applies 42 as "42"
            // and plain records "applied", in submission order.
            Assert.Equal(new[] { "broken", "broken", "42", "applied" }, results);
        }

        [Fact]
        public void CancelAllCompletesTheTasksOfCommandsItRefusesOrTakesFromTheBuffer()
        {
            // The gate holds each command inside execute until Set is called.
            using (var gate = new ManualResetEventSlim())
            {
                // While CancelAll waits for a running command, a new command is refused.
                var running = m_runner.RunCommand(new object(), new GenericCommand(execute: (Action<ICommandStatusReporter>)(r => gate.Wait())));
                // CancelAll starts while the first command is blocked on the gate, so its task
                // cannot complete yet.
                var cancelling = m_runner.CancelAll();
                var refused = m_runner.RunCommand(new object(), new GenericCommand(execute: (Action<ICommandStatusReporter>)(r => { })));
                // Wait throws an AggregateException whether the refused task is faulted or
                // cancelled, so either outcome passes.
                Assert.Throws<AggregateException>(() => refused.Wait(Patience));
                gate.Set();
                // Releasing the gate lets the running command finish, after which CancelAll can
                // complete.
                Assert.True(cancelling.Wait(Patience));
                Assert.True(running.Wait(Patience));
            }

            using (var gate = new ManualResetEventSlim())
            {
                // The runner hands this many commands on at once; the two after them wait in its
                // buffer and are cancelled there.
                var handedOn = Math.Max(8, Environment.ProcessorCount * 4);
                var commands = Enumerable.Range(0, handedOn + 2)
                    .Select(i => m_runner.RunCommand(new object(), new GenericCommand(execute: (Action<ICommandStatusReporter>)(r => gate.Wait()))))
                    .ToList();
                var cancelling = m_runner.CancelAll();
                // Checked right after CancelAll returns, without waiting, so the buffered tasks
                // must already be cancelled.
                Assert.All(commands.Skip(handedOn), t => Assert.True(t.IsCanceled));
                gate.Set();
                Assert.True(cancelling.Wait(Patience));
                // The handed-on commands are not cancelled; they complete once the gate opens.
                Assert.True(Task.WhenAll(commands.Take(handedOn)).Wait(Patience));
            }
        }

        /// <summary>
        /// A cancellable command: its token exists only once the runner has prepared it.
        /// </summary>
        private sealed class Answer : CancellableCommand<int>
        {
            /// <summary>
            /// The token goes to the base class, which exposes it through the CancellationToken
            /// property.
            /// </summary>
            public Answer(CancellationToken token) : base(token) { }

            protected override int DoExecute(ICommandStatusReporter commandStatusReporter)
            {
                // Reads the base class's token, not the constructor argument, so an
                // already-cancelled token ends the command as cancelled.
                CancellationToken.ThrowIfCancellationRequested();
                return 42;
            }
        }

        /// <summary>
        /// The device side of VLAN reads: the real service talks to the device's CLI.
        /// </summary>
        private sealed class VlanDevice : IVlanService
        {
            /// <summary>
            /// A single instance, so the test can compare the result by reference.
            /// </summary>
            public DeviceConfiguration Configuration { get; } = new DeviceConfiguration();
            public Exception Failure { get; set; }
            /// <summary>
            /// Holds the reference from the most recent call, for the address check.
            /// </summary>
            public IDeviceReference AskedFor { get; private set; }

            public DeviceConfiguration GetConfiguration(IDeviceReference deviceReference)
            {
                AskedFor = deviceReference;
                if (Failure != null)
                    throw Failure;
                return Configuration;
            }

            /// <summary>
            /// The token is ignored; both overloads share the same result and failure.
            /// </summary>
            public DeviceConfiguration GetConfiguration(IDeviceReference deviceReference, CancellationToken cancellationToken) => GetConfiguration(deviceReference);

            /// <summary>
            /// No test writes VLANs, so this overload throws NotSupportedException.
            /// </summary>
            public SetVlanConfigurationsResults SetConfiguration(IDeviceReference deviceReference, IList<Configuration> deviceVlanConfigurations) => throw new NotSupportedException();
        }
    }
}
