/*
 * Checks that the diagnostics processor polls the device that has waited longest and turns each
 * probe reading into one event. A local SNMP responder answers the CPU and temperature probes. A
 * manual Clock serves as both time source and sleeper, so the test moves time itself and records
 * every wait the processor asks for. ProcessOne is called three times, and the sleeps and
 * timestamps show the polling order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Diagnostics;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Diagnostics.Probes.Snmp;
using DorroZa.Services;
using DorroZa.Tests.Models;
using DorroZa.Tests.Services;
using SnmpSharpNet;
using Xunit;

namespace DorroZa.Tests.Diagnostics
{
    public class ProcessorTests : IDisposable
    {
        private static readonly DateTime s_start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The responder answers two fixed OIDs with 4250 and 35. The test expects CPU events of
        /// 42.5 and a temperature of 35.
        /// </summary>
        private readonly SnmpResponder m_agent = new SnmpResponder(new[]
        {
            new KeyValuePair<string, AsnType>("1.3.6.1.4.1.16177.2.1.5.3.2.1.0", new Integer32(4250)),
            new KeyValuePair<string, AsnType>("1.3.6.1.2.1.99.1.1.1.4.1000", new Integer32(35)),
        });
        /// <summary>
        /// One Clock is passed as both ITimeProvider and IThreadControl. Every sleep therefore
        /// moves the time the processor reads next.
        /// </summary>
        private readonly Clock m_clock = new Clock { UtcNow = s_start };
        private readonly MeasurementFactory m_measurementFactory = new MeasurementFactory();
        private readonly ModelKit m_kit = new ModelKit();

        public void Dispose() => m_agent.Dispose();

        [Fact]
        public void Devices_are_polled_longest_waiting_first_and_each_probe_gives_an_event()
        {
            var cpu = new ConcreteMeasurementDescriptor("CPU", Unit.CpuLoad, new CpuLoadProbe(m_measurementFactory));
            var temperature = new ConcreteMeasurementDescriptor("Temperature", Unit.Temperature, new DeviceTemperatureProbe(m_measurementFactory));
            var first = Monitored("sw-1", cpu, temperature);
            var second = Monitored("sw-2", cpu);
            // The processor is built with a 10 second polling period over both devices. Its SNMP
            // client talks to the responder's port.
            var processor = new DorroZa.Diagnostics.Processor.ProcessorFactory(m_clock, m_clock, new HighLevelSnmpClient(new SnmpClientFactory(), m_agent.Port),
                new MeasurementEventFactory(m_clock), m_measurementFactory).Create(TimeSpan.FromSeconds(10), new[] { first, second });

            // Trace: round 1 at t=0 polls one device. The clock then moves to t=3. Round 2 polls
            // the other device, which has never been polled, so there is no sleep. Round 3 picks
            // the first device again; it was last polled at t=0 and is due at t=10. The processor
            // sleeps 10−3=7 s, which is the only recorded sleep, and the events are stamped
            // start+10 s.
            var round1 = processor.ProcessOne(CancellationToken.None);
            m_clock.UtcNow += TimeSpan.FromSeconds(3);
            var round2 = processor.ProcessOne(CancellationToken.None);
            var round3 = processor.ProcessOne(CancellationToken.None);

            // Both devices are polled at once; the third poll waits for the first one's period.
            Assert.Equal(new[] { TimeSpan.FromSeconds(7) }, m_clock.Sleeps);
            var firstPolled = round1.First().Device;
            Assert.NotSame(firstPolled, round2.First().Device);
            Assert.All(round3, e => Assert.Same(firstPolled, e.Device));
            Assert.All(round3, e => Assert.Equal(s_start.AddSeconds(10), e.TimestampUtc));

            // sw-1 has two probes and sw-2 has one, so rounds 1 and 2 together must give exactly
            // three events.
            var all = round1.Concat(round2).ToList();
            Assert.Equal(3, all.Count);
            Assert.All(all.Where(e => e.Descriptor == cpu), e => Assert.Equal(42.5, e.Measurement.Value));
            Assert.Equal(35, all.Single(e => e.Descriptor == temperature).Measurement.Value);
            Assert.Equal("sw-1", all.Single(e => e.Descriptor == temperature).Device.Hostname);
        }

        private IMonitoredDevice Monitored(string hostname, params IConcreteMeasurementDescriptor[] measurements)
        {
            var node = m_kit.Add(m_kit.VendorDevice("127.0.0.1"));
            node.Hostname = hostname;
            return new MonitoredDeviceFactory().Create(node, new DeviceDescriptor(node, measurements), measurements);
        }

        /// <summary>
        /// Time stands still unless a test or a sleep moves it.
        /// </summary>
        private sealed class Clock : ITimeProvider, IThreadControl
        {
            public DateTime UtcNow { get; set; }
            /// <summary>
            /// Derived from UtcNow, so moving UtcNow also moves local time.
            /// </summary>
            public DateTime Now => UtcNow.ToLocalTime();
            public List<TimeSpan> Sleeps { get; } = new List<TimeSpan>();

            /// <summary>
            /// Records the requested span and jumps time ahead instead of blocking. The test runs
            /// without real delay, and Sleeps lists every wait in order.
            /// </summary>
            public void Sleep(TimeSpan timeSpan, CancellationToken cancellationToken)
            {
                Sleeps.Add(timeSpan);
                UtcNow += timeSpan;
            }

            public void Sleep(TimeSpan timeSpan) => Sleep(timeSpan, CancellationToken.None);
            public void Sleep(int milliSeconds) => Sleep(TimeSpan.FromMilliseconds(milliSeconds));
            public void Sleep(int milliSeconds, CancellationToken cancellationToken) => Sleep(TimeSpan.FromMilliseconds(milliSeconds), cancellationToken);
            /// <summary>
            /// The Wait and Delay overloads throw, so the test fails at once if the processor uses
            /// anything but Sleep.
            /// </summary>
            public int Wait(TimeSpan timeSpan, WaitHandle[] handles, CancellationToken cancellationToken) => throw new NotSupportedException();
            public int Wait(int milliSeconds, WaitHandle[] handles, CancellationToken cancellationToken) => throw new NotSupportedException();
            public Task Delay(TimeSpan timeSpan) => throw new NotSupportedException();
            public Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken) => throw new NotSupportedException();
        }
    }
}
