/*
 * Runs the syslog service end to end without a socket. A nested receiver factory gives the Server
 * a receiver whose Send raises DatagramReceived with the UTF-8 bytes of a line. The service parses
 * each datagram and keeps the newest lines per sender address. It then saves them with the
 * project's auxiliary data, reloads them in a fresh service, and exports one device's buffer to a
 * file. The retain count of two in the AppKit settings is what trims the first device's three
 * lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Syslog.Persistence;
using DorroZa.Common;
using DorroZa.Syslog;
using DorroZa.Tests.Services;
using log4net;
using Xunit;
using SyslogService = DorroZa.ApplicationServices.Syslog.Service;

namespace DorroZa.Tests.ApplicationServices
{
    public class SyslogServiceTests
    {
        private static readonly IPAddress SwitchA = IPAddress.Parse("10.0.0.1");
        private static readonly IPAddress SwitchB = IPAddress.Parse("10.0.0.2");

        [Fact]
        public void KeepsTheNewestLinesPerDeviceAndReloadsThemFromTheProject()
        {
            // LineRetainCount 2 caps every per-device buffer at two lines, and the oldest line is
            // dropped first.
            using (var kit = new AppKit(syslog: new SyslogSettings { IsEnabled = true, LineRetainCount = 2 }))
            {
                var receivers = new Receivers();
                var globalState = new GlobalState { CurrentlyOpenProject = kit.Project };
                var log = LogManager.GetLogger(typeof(SyslogServiceTests));
                // Both service instances share receivers and globalState, so the reloaded one
                // reads from the same project the first one saved into.
                SyslogService Start() => new SyslogService(new Server(new MessageParser(), log, receivers), new TimeProvider(), globalState,
                    new InlineUiThread(), new SyslogSerializer(new XmlSerializationService(), new FileSystemService(), log), new FileSystemService());

                var service = Start();
                foreach (var text in new[] { "one", "two", "three" })
                    receivers.Current.Send(SwitchA, "<34>Oct 11 22:14:15 sw1 su: " + text);
                receivers.Current.Send(SwitchB, "<86>Feb  5 07:03:09 sw2 sshd[412]: Accepted password");
                // A line with no syslog header is dropped, which is why the second device's buffer
                // ends up with a single entry.
                receivers.Current.Send(SwitchB, "not syslog at all");

                Assert.Equal(new[] { "two", "three" }, service.SyslogBuffers[SwitchA].Select(m => m.Line));
                // Line holds only the message text; the priority, timestamp, host and tag before
                // it are stripped.
                Assert.Equal(new[] { "Accepted password" }, service.SyslogBuffers[SwitchB].Select(m => m.Line));
                var stored = service.SyslogBuffers[SwitchA];

                // The save request writes the buffers into the project before the service is
                // disposed and a new one is started.
                globalState.RaiseSaveAuxiliaryDataRequested();
                service.Dispose();
                var reloaded = Start();

                // Comparing line and UTC timestamp together shows that timestamps survive the
                // round trip unchanged.
                Assert.Equal(stored.Select(m => (m.Line, m.TimestampUtc)), reloaded.SyslogBuffers[SwitchA].Select(m => (m.Line, m.TimestampUtc)));
                Assert.Single(reloaded.SyslogBuffers[SwitchB]);

                var export = Path.Combine(kit.Folder, "a.log");
                reloaded.ExportLogMessages(SwitchA, export);
                // Each exported line carries a prefix ending in "] ", and the message text follows
                // it; the test cuts the prefix off before comparing.
                Assert.Equal(new[] { "two", "three" }, File.ReadAllLines(export, Encoding.UTF8).Select(l => l.Substring(l.IndexOf("] ") + 2)));
                reloaded.Dispose();
            }
        }

        /// <summary>
        /// The syslog listener's stand-in: the real receiver binds UDP port 514. Datagrams are
        /// handed to the server as the receiver would.
        /// </summary>
        private sealed class Receivers : IUdpReceiverFactory
        {
            /// <summary>
            /// Create replaces this on every call, so it always points at the most recently created
            /// receiver.
            /// </summary>
            public Receiver Current { get; private set; }

            public IUdpReceiver Create() => Current = new Receiver();

            public sealed class Receiver : IUdpReceiver
            {
                public event Action<IPEndPoint, byte[]> DatagramReceived;
                /// <summary>
                /// Start and Stop do nothing, so no port is bound.
                /// </summary>
                public void Start(int port) { }
                public void Stop() { }
                /// <summary>
                /// Each line arrives from port 514 of the given address; the service keys its
                /// buffers by the address alone.
                /// </summary>
                public void Send(IPAddress from, string line) => DatagramReceived?.Invoke(new IPEndPoint(from, 514), Encoding.UTF8.GetBytes(line));
            }
        }
    }
}
