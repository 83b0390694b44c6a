/*
 * Runs the SNMP client and trap host over real UDP on the loopback address, each test against a
 * small in-process agent or a trap sender on a fresh port. The client tests share one agent built
 * in the constructor and disposed after each test. The agent's values include a two-column bridge
 * port table, so the tests can check a table walk, a column mapping, ordered multi-get and a
 * timeout. The trap tests encode v1 and v2c packets, send them to a running trap host, and check
 * the address, trap OID and payload varbinds it raises, including recovery after a malformed
 * datagram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorroZa.Common.Snmp;
using DorroZa.Services;
using log4net;
using SnmpSharpNet;
using Xunit;

namespace DorroZa.Tests.Services
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own agent on its own port
    /// and disposes it afterwards.
    /// </summary>
    public class HighLevelSnmpClientTests : IDisposable
    {
        /// <summary>
        /// Row prefix of the port table: a column number and then the port index are appended to
        /// it, as in BasePortEntry.2.7 for column 2 of port 7.
        /// </summary>
        private const string BasePortEntry = "1.3.6.1.2.1.17.1.4.1";
        private readonly SnmpResponder m_agent;
        private readonly HighLevelSnmpClient m_client;

        public HighLevelSnmpClientTests()
        {
            // 25 bridge ports with two columns: 50 values, more than one GetBulk answer holds.
            var values = new List<KeyValuePair<string, AsnType>>
            {
                new KeyValuePair<string, AsnType>("1.3.6.1.2.1.1.5.0", new OctetString("sw-1")),
                new KeyValuePair<string, AsnType>("1.3.6.1.2.1.17.1.5.0", new Integer32(7)),
            };
            // Port n gets 1000 + n in column 2 and n * 10 in column 4, so port 17 holds 1017 and
            // 170, the values the table test reads from rows[16].
            for (uint port = 1; port <= 25; port++)
            {
                values.Add(new KeyValuePair<string, AsnType>($"{BasePortEntry}.2.{port}", new Integer32(1000 + (int)port)));
                values.Add(new KeyValuePair<string, AsnType>($"{BasePortEntry}.4.{port}", new Counter32(port * 10)));
            }
            m_agent = new SnmpResponder(values);
            // The client is bound to the agent's own port, so its requests reach this in-process
            // responder.
            m_client = new HighLevelSnmpClient(new SnmpClientFactory(), m_agent.Port);
        }

        public void Dispose() => m_agent.Dispose();

        [Fact]
        public void Table_walk_builds_one_row_per_index_and_stops_at_the_end_of_the_table()
        {
            // The agent holds nothing past column 4 of port 25, so the walk must end at the
            // table's last row and yield exactly 25 rows in port order; Circuit stays null because
            // the agent has no column for it.
            var rows = m_client.QueryTable<Dot1DBasePortTableRow>("public", IPAddress.Loopback, CancellationToken.None).ToList();

            Assert.Equal(Enumerable.Range(1, 25).Select(p => (uint)p), rows.Select(r => r.Port));
            Assert.Equal(1017, rows[16].IfIndex.Value);
            Assert.Equal(170u, rows[16].DelayExceededDiscards.Value);
            Assert.Null(rows[16].Circuit);
        }

        [Fact]
        public void Column_override_maps_interface_index_to_port_number()
        {
            // The mapping is keyed by the column 2 value, so 1003, held by port 3, maps to 3.
            var mapping = m_client.GetInterfaceIndexToPortNumberMapping("public", IPAddress.Loopback, CancellationToken.None);

            Assert.Equal(25, mapping.Count);
            Assert.Equal(3, mapping[1003]);
        }

        [Fact]
        public void Multiple_get_keeps_request_order_and_a_missing_single_value_is_null()
        {
            // The first OID is not among the agent's values: in a multi-get it still keeps
            // position 0 as NoSuchInstance, while a single get of it returns null.
            var values = m_client.QueryMultipleValues("public", IPAddress.Loopback, new Oid("1.3.6.1.2.1.1.6.0"), new Oid("1.3.6.1.2.1.1.5.0"));

            Assert.IsType<NoSuchInstance>(values[0].Value);
            Assert.Equal("sw-1", values[1].Value.ToString());
            Assert.Null(m_client.QuerySingleValue("public", IPAddress.Loopback, new Oid("1.3.6.1.2.1.1.6.0")));
        }

        [Fact]
        public void Silent_agent_times_out()
        {
            // Nothing is bound to a port FreeUdpPort has just released, so no answer ever comes
            // and the walk ends in TimeoutException.
            var silent = new HighLevelSnmpClient(new SnmpClientFactory(), FreeUdpPort());

            Assert.Throws<TimeoutException>(() => silent.WalkTree("public", IPAddress.Loopback, new Oid("1.3.6.1.2.1.1")));
        }

        internal static int FreeUdpPort()
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Binding to port 0 makes the OS choose a free port; the socket closes at the end
                // of the using block, leaving the port unbound for the caller.
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }
    }

    public class SnmpTrapTests
    {
        [Theory]
        [InlineData("1.3.6.1.6.3.1.1.5.3", TrapId.LinkDown)]
        [InlineData("1.3.6.1.4.1.16177.2.1.6.2.0.2", TrapId.FrntRingDown)]
        [InlineData("1.3.6.1.4.1.9.9.9", TrapId.Unknown)]
        public void Received_v2c_trap_is_parsed_into_its_event(string trapOid, TrapId expected)
        {
            // A v2c trap lists uptime and trap OID first and payload after them; the last
            // assertion shows the host strips both and passes on only the payload varbind.
            var packet = new SnmpV2Packet { Community = new OctetString("trap") };
            packet.Pdu.Type = PduType.V2Trap;
            packet.Pdu.RequestId = 1;
            packet.Pdu.VbList.Add(new Vb(new Oid("1.3.6.1.2.1.1.3.0"), new TimeTicks(100)));
            packet.Pdu.VbList.Add(new Vb(new Oid("1.3.6.1.6.3.1.1.4.1.0"), new Oid(trapOid)));
            packet.Pdu.VbList.Add(new Vb(new Oid("1.3.6.1.2.1.2.2.1.1.3"), new Integer32(3)));

            var trap = Receive(packet.encode()).First();
            Assert.Equal(IPAddress.Loopback, trap.Item1);
            Assert.Equal(expected, new SnmpTrapParser().Parse(trap.Item2, trap.Item3));
            Assert.Equal(new Oid("1.3.6.1.2.1.2.2.1.1.3"), trap.Item3.Single().Oid);
        }

        [Theory]
        [InlineData(2, 0, TrapId.LinkDown)]
        [InlineData(6, 2, TrapId.FrntRingDown)]
        public void Received_v1_trap_is_passed_on_under_its_v2_trap_oid(int generic, int specific, TrapId expected)
        {
            // With generic 2 the host must report the standard link-down trap OID; with generic 6,
            // enterprise-specific, it must use the enterprise, then 0, then the specific number,
            // here ending in .0.2, the same OID the v2c test maps to FrntRingDown.
            var packet = new SnmpV1TrapPacket { Community = new OctetString("trap") };
            packet.Pdu.Enterprise = new Oid("1.3.6.1.4.1.16177.2.1.6.2");
            packet.Pdu.Generic = generic;
            packet.Pdu.Specific = specific;
            packet.Pdu.VbList.Add(new Vb(new Oid("1.3.6.1.2.1.2.2.1.1.3"), new Integer32(3)));

            var trap = Receive(packet.encode()).First();

            Assert.Equal(expected, new SnmpTrapParser().Parse(trap.Item2, trap.Item3));
            Assert.Equal(new Oid("1.3.6.1.2.1.2.2.1.1.3"), trap.Item3.Single().Oid);
        }

        [Fact]
        public void Malformed_datagram_is_skipped_and_the_next_trap_is_still_received()
        {
            var packet = new SnmpV2Packet { Community = new OctetString("trap") };
            packet.Pdu.Type = PduType.V2Trap;
            packet.Pdu.VbList.Add(new Vb(new Oid("1.3.6.1.6.3.1.1.4.1.0"), new Oid("1.3.6.1.6.3.1.1.5.3")));

            // The three bytes are a truncated BER header sent just before the valid trap in each
            // round, so the host must drop the bad datagram and keep listening.
            var trap = Receive(new byte[] { 0x30, 0x05, 0x02 }, packet.encode()).First();

            Assert.Equal(new Oid("1.3.6.1.6.3.1.1.5.3"), trap.Item2);
        }

        /// <summary>
        /// Starts a host and sends the datagrams, in order, until a trap is heard (the host binds on
        /// its own thread); returns the traps heard.
        /// </summary>
        private static List<Tuple<IPAddress, Oid, VbCollection>> Receive(params byte[][] datagrams)
        {
            var port = HighLevelSnmpClientTests.FreeUdpPort();
            var received = new List<Tuple<IPAddress, Oid, VbCollection>>();
            using (var arrived = new ManualResetEventSlim())
            using (var host = new UdpServerBasedSnmpTrapHost(LogManager.GetLogger(typeof(SnmpTrapTests)), port))
            using (var sender = new UdpClient())
            {
                host.TrapEvent += (time, address, oid, vbs) => { received.Add(Tuple.Create(address, oid, vbs)); arrived.Set(); };
                host.Start();
                // The host binds on its own thread, so early datagrams can be lost; each round
                // resends every datagram and waits 200 ms, for at most 25 rounds, about 5 seconds.
                // Resends can produce repeated traps, which is why callers take only the first.
                for (var i = 0; i < 25 && !arrived.IsSet; i++)
                {
                    foreach (var datagram in datagrams)
                        sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                    arrived.Wait(200);
                }
                // Stopped inside the using block so no handler adds to the list after it is
                // returned.
                host.Stop();
            }
            return received;
        }
    }
}
