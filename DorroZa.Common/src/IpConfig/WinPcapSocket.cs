/*
 * Sends through an ordinary UDP client and receives through packet capture. Data is broadcast from
 * local port 5098, and packets sent to that port are picked up by the WinPcap service handle. Each
 * one is queued together with the interface it arrived on, and ReceiveData hands it out. The
 * capture callback and ReceiveData communicate only through a concurrent queue and an auto-reset
 * event. Dispose releases the capture handle, the event and the bound port, so an instance must be
 * disposed before the next one can bind 5098.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PacketDotNet;

namespace DorroZa.Common.IpConfig
{
    public class WinPcapSocket : IWinPcapSocket, IDisposable
    {
        const ushort SourcePort = 5098;
        const ushort DestinationPort = 5097;
        readonly ConcurrentQueue<DataReception> m_packetQueue = new ConcurrentQueue<DataReception>();
        readonly AutoResetEvent m_packetAvailableEvent = new AutoResetEvent(false);
        /// <summary>
        /// Bound in a field initializer, which runs before the constructor body, so construction
        /// fails while port 5098 is already bound, before any capture handle is acquired.
        /// </summary>
        readonly UdpClient m_udpClient = new UdpClient(SourcePort);
        readonly IWinPcapServiceHandle m_winPcapServiceHandle;

        public WinPcapSocket(IWinPcapService winPcapService)
        {
            if (winPcapService == null)
                throw new ArgumentNullException("winPcapService");

            // The filter text ignores the interface and is the same for each one: "udp port 5098".
            m_winPcapServiceHandle = winPcapService.AcquireServiceHandle(networkInterface =>
            {
                return string.Format("udp port {0}", SourcePort);
            }, OnPacketArrival);
        }

        public void Dispose()
        {
            m_winPcapServiceHandle.Dispose();
            m_packetAvailableEvent.Dispose();
            m_udpClient.Close();
        }

        /// <summary>
        /// Runs for each captured packet and keeps only Ethernet frames carrying IPv4 UDP addressed
        /// to port 5098. This narrows the filter, which also matches packets sent from that port,
        /// down to incoming replies. Single throws unless exactly one service interface has the
        /// capturing device.
        /// </summary>
        void OnPacketArrival(SharpPcap.CaptureEventArgs e)
        {
            Packet packet = Packet.ParsePacket(e.Packet.LinkLayerType, e.Packet.Data);
            if (packet.GetType() != typeof(EthernetPacket))
                return;
            var ethernetPacket = (EthernetPacket)packet;

            if (ethernetPacket.Type != EthernetType.IPv4)
                return;
            var ipv4Packet = (IPv4Packet)ethernetPacket.PayloadPacket;
            if (ipv4Packet.Protocol != PacketDotNet.ProtocolType.Udp)
                return;
            var udpPacket = (UdpPacket)ipv4Packet.PayloadPacket;
            if (udpPacket.DestinationPort != SourcePort)
                return;

            var networkInterfaces = m_winPcapServiceHandle.Service.NetworkInterfaces.ToArray();
            m_packetQueue.Enqueue(new DataReception(networkInterfaces.Single(@if => @if.Device == e.Device), udpPacket.PayloadData));
            m_packetAvailableEvent.Set();
        }

        /// <summary>
        /// Returns a queued packet at once if one is waiting; otherwise it waits on the event for
        /// whatever remains of timeout and checks the queue again. The queue is re-checked after
        /// each wake because one Set can stand for several packets, or for one already taken. With
        /// a 2 s timeout and 1.5 s gone, the wait is 0.5 s; once time is up, a zero wait only
        /// reports whether the event was already set. A negative timeout reaches WaitOne unchanged,
        /// where -1 ms means no limit. Null means nothing arrived in time.
        /// </summary>
        public DataReception ReceiveData(TimeSpan timeout)
        {
            DataReception result;
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                if (m_packetQueue.TryDequeue(out result))
                {
                    return result;
                }
                var remaining = timeout < TimeSpan.Zero ? timeout : TimeSpan.FromTicks(Math.Max(0L, (timeout - stopwatch.Elapsed).Ticks));
                if (!m_packetAvailableEvent.WaitOne(remaining))
                {
                    return null;
                }
            }
        }

        public void SendData(INetworkInterface networkInterface, byte[] data)
        {
            // Broadcasts on the interface's subnet from source port 5098, so
            // replies are received through capture.
            m_udpClient.Send(data, data.Length, new IPEndPoint(networkInterface.LocalAddress.BroadcastAddress, DestinationPort));
        }
    }
}
