/*
 * Checks that a receiver made by UdpReceiverFactory, started on a free loopback port, raises
 * DatagramReceived with the sender's endpoint and the exact bytes sent. FreeUdpPort finds the
 * port, and SendAndReceive subscribes, sends one UTF-8 datagram and waits for the event. The test
 * stops the receiver in a finally block, whether or not the assertions pass.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DorroZa.Common;
using Xunit;

namespace DorroZa.Tests.Common
{
    public class UdpReceiverTests
    {
        /// <summary>
        /// Binds to port 0 so the system picks an unused port, reads the number back and closes the
        /// socket so the receiver can bind that number.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Subscribes before sending so the datagram cannot arrive unobserved; the handler stores
        /// the pair and sets the event, and the finally block unsubscribes even when the
        /// five-second wait fails.
        /// </summary>
        private static Tuple<IPEndPoint, byte[]> SendAndReceive(IUdpReceiver receiver, int port, string text)
        {
            Tuple<IPEndPoint, byte[]> received = null;
            using (var arrived = new ManualResetEventSlim())
            {
                Action<IPEndPoint, byte[]> handler = (sender, data) => { received = Tuple.Create(sender, data); arrived.Set(); };
                receiver.DatagramReceived += handler;
                try
                {
                    using (var client = new UdpClient())
                    {
                        var payload = Encoding.UTF8.GetBytes(text);
                        client.Send(payload, payload.Length, new IPEndPoint(IPAddress.Loopback, port));
                    }
                    Assert.True(arrived.Wait(TimeSpan.FromSeconds(5)), "no datagram arrived");
                }
                finally
                {
                    receiver.DatagramReceived -= handler;
                }
            }
            return received;
        }

        [Fact]
        public void ReceivesADatagramSentToTheLoopback()
        {
            var port = FreeUdpPort();
            var receiver = new UdpReceiverFactory().Create();
            receiver.Start(port);
            try
            {
                var received = SendAndReceive(receiver, port, "<13>Oct 11 22:14:15 sw1 link up");

                // Only the address is compared, because the sender's port is the client's
                // ephemeral one.
                Assert.Equal(IPAddress.Loopback, received.Item1.Address);
                Assert.Equal("<13>Oct 11 22:14:15 sw1 link up", Encoding.UTF8.GetString(received.Item2));
            }
            finally
            {
                receiver.Stop();
            }
        }
    }
}
