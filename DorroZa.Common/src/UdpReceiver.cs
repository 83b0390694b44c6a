using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace DorroZa.Common
{
    /// <summary>
    /// Receives UDP datagrams on all local addresses of a port on a background thread and raises
    /// DatagramReceived for each one, on that thread.
    /// </summary>
    public class UdpReceiver : IUdpReceiver
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(UdpReceiver));

        private readonly object m_lock = new object();
        private UdpClient m_client;
        private Thread m_thread;

        public event Action<IPEndPoint, byte[]> DatagramReceived;

        /// <summary>
        /// Binding fails with a SocketException, e.g. when the port is taken.
        /// </summary>
        public void Start(int port)
        {
            lock (m_lock)
            {
                if (m_client != null)
                {
                    throw new InvalidOperationException("The receiver is already started.");
                }
                m_client = new UdpClient(new IPEndPoint(IPAddress.Any, port));
                m_thread = new Thread(Receive) { IsBackground = true, Name = "UDP receiver on port " + port };
                m_thread.Start(m_client);
            }
        }

        public void Stop()
        {
            UdpClient client;
            Thread thread;
            lock (m_lock)
            {
                if (m_client == null)
                {
                    return;
                }
                // Only the socket is closed here, which ends a blocked or starting Receive with an
                // exception the thread handles; UdpClient.Close clears its Client before it counts
                // as closed, so a Receive starting meanwhile would throw NullReferenceException.
                client = m_client;
                client.Client.Close();
                m_client = null;
                thread = m_thread;
                m_thread = null;
            }
            if (thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            client.Close();
        }

        private void Receive(object state)
        {
            var client = (UdpClient)state;
            while (true)
            {
                IPEndPoint sender = null;
                byte[] data;
                try
                {
                    data = client.Receive(ref sender);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    // Closing the socket ends a blocked Receive with an error; anything else,
                    // such as an ICMP port unreachable report, is logged and receiving goes on.
                    if (client.Client == null || !client.Client.IsBound)
                    {
                        return;
                    }
                    lock (m_lock)
                    {
                        if (m_client != client)
                        {
                            return;
                        }
                    }
                    s_log.Warn("UDP receive failed", ex);
                    continue;
                }

                try
                {
                    DatagramReceived?.Invoke(sender, data);
                }
                catch (Exception ex)
                {
                    s_log.Error("UDP datagram handler failed", ex);
                }
            }
        }
    }
}
