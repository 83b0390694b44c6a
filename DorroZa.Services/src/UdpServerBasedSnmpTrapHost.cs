/*
 * Listens for SNMP traps on a UDP port on a dedicated thread and raises TrapEvent for each one.
 * Start creates the thread once, and its loop binds an IPv4 socket on all interfaces. Each pass
 * waits for either a datagram or the die event, decodes the datagram as an SNMPv1 trap or an
 * SNMPv2c packet, and hands the UTC receive time, sender, trap OID and bindings to subscribers.
 * Stop and Dispose signal the die event and join the thread. An error in one datagram is logged
 * and skipped, while a failure of the loop itself raises ServerThreadFailed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;
using SnmpSharpNet;

namespace DorroZa.Services
{
    /// <summary>
    /// Server based SNMP trap host.
    /// </summary>
    public class UdpServerBasedSnmpTrapHost : ISnmpTrapHost
    {
        private readonly ILog m_log;
        /// <summary>
        /// StopHost signals this event to end the loop, and StartHost resets it so the host can
        /// start again after a stop.
        /// </summary>
        private readonly ManualResetEvent m_dieEvent = new ManualResetEvent(false);
        /// <summary>
        /// Non-null from a successful StartHost until StopHost; IsHostStarted reports exactly this.
        /// </summary>
        private Thread m_serverThread;

        private readonly int m_port;

        /// <param name="port">UDP port to listen on; traps go to 162 unless a setting says otherwise.</param>
        public UdpServerBasedSnmpTrapHost(ILog log, int port = 162)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            m_log = log;
            m_port = port;
        }

        public void Start()
        {
            if(!IsHostStarted)
                StartHost();
        }

        /// <summary>
        /// Blocks until the server thread has exited and closed its socket; does nothing when the
        /// host is not started.
        /// </summary>
        public void Stop()
        {
            StopHost();
        }

        /// <summary>
        /// Both events are raised on the server thread, and no further datagram is received while a
        /// TrapEvent handler runs.
        /// </summary>
        public event Action<Exception> ServerThreadFailed;
        public event Action<DateTime, IPAddress, Oid, VbCollection> TrapEvent;

        public bool IsHostStarted => m_serverThread != null;

        private void StartHost()
        {
            if (m_serverThread != null)
            {
                return;
            }

            m_dieEvent.Reset();
            // This is a foreground thread, so a started host keeps the process alive until Stop or
            // Dispose is called.
            m_serverThread = new Thread(ServerHostThreadEntryPoint);

            try
            {
                m_serverThread.Start();
            }
            catch (Exception e)
            {
                // Cleared so that IsHostStarted reports false and a later Start can try again.
                m_serverThread = null;
                m_log.ErrorFormat("Failed to start thread for SNMP trap host: {0}", e);
                throw;
            }
        }

        private void StopHost()
        {
            if (m_serverThread == null)
            {
                return;
            }
            m_dieEvent.Set();
            m_serverThread.Join();
            m_serverThread = null;
        }

        /// <summary>
        /// The host is stopped before the event is disposed, because the server thread waits on
        /// that event until it exits.
        /// </summary>
        public void Dispose()
        {
            StopHost();
            m_dieEvent.Dispose();
        }

        private void ServerHostThreadEntryPoint()
        {
            Socket server = null;
            try
            {
                // Open new socket & bind to all interfaces
                server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                var local = new IPEndPoint(IPAddress.Any, m_port);

                // allocate new buffer
                var inBuffer = new byte[65536];

                // If binding fails, for instance because the port is in use, the outer catch
                // raises ServerThreadFailed and the thread ends. m_serverThread still stays set
                // until Stop is called.
                server.Bind(local);

                var die = false;
                while (!die)
                {
                    // Receive async/wait for event
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);

                    var result = server.BeginReceiveFrom(inBuffer, 0, inBuffer.Length, SocketFlags.None, ref remote, null, null);

                    var handles = new WaitHandle[] { m_dieEvent, result.AsyncWaitHandle };
                    // WaitAny returns the lowest index among signalled handles, and the die event
                    // comes first, so a stop wins over a datagram that arrived at the same moment.
                    var inHandle = WaitHandle.WaitAny(handles);
                    if (handles[inHandle] == m_dieEvent)
                    {
                        die = true;
                    }
                    else
                    {
                        try
                        {
                            var receivedLength = server.EndReceiveFrom(result, ref remote);
                            if (receivedLength <= 0) { continue; }

                            var version = SnmpPacket.GetProtocolVersion(inBuffer, receivedLength);

                            SnmpPacket pkt;

                            if (version == (int)SnmpVersion.Ver1)
                            {
                                // Parse SNMP Version 1 TRAP packet
                                pkt = new SnmpV1TrapPacket();
                            }
                            else if (version == (int)SnmpVersion.Ver2)
                            {
                                // Parse SNMP Version 2 TRAP packet
                                pkt = new SnmpV2Packet();
                            }
                            else
                            {
                                // A version other than 1 or 2, such as SNMPv3, is logged and the
                                // datagram is dropped.
                                m_log.ErrorFormat("Unknown SNMP version found in trap message: {0}", version);
                                pkt = null;
                            }

                            if (pkt != null)
                            {
                                pkt.decode(inBuffer, receivedLength);

                                var trapEvent = TrapEvent;
                                if (trapEvent != null)
                                {
                                    if (pkt is SnmpV1TrapPacket)
                                    {
                                        var snmpPacket = ((SnmpV1TrapPacket)pkt);
                                        // Passed on under its SNMPv2 trap OID (RFC 3584), as subscribers
                                        // match traps: a generic trap as snmpTraps.(generic + 1), an
                                        // enterprise-specific one (6) as enterprise.0.specific.
                                        var trapOid = snmpPacket.Pdu.Generic == 6
                                            ? new Oid(string.Format("{0}.0.{1}", snmpPacket.Pdu.Enterprise, snmpPacket.Pdu.Specific))
                                            : new Oid(string.Format("1.3.6.1.6.3.1.1.5.{0}", snmpPacket.Pdu.Generic + 1));
                                        // Traced through the conversion, generic trap 3 becomes
                                        // 1.3.6.1.6.3.1.1.5.4, and generic 6 with enterprise E and
                                        // specific 2 becomes E.0.2. The cast of remote to
                                        // IPEndPoint holds because the socket is IPv4.
                                        trapEvent(DateTime.UtcNow, ((IPEndPoint)remote).Address, trapOid, snmpPacket.Pdu.VbList);
                                    }
                                    else
                                    {
                                        // An SNMPv2c trap already carries its trap OID in the PDU,
                                        // so that OID is passed on as received.
                                        trapEvent(DateTime.UtcNow, ((IPEndPoint)remote).Address, pkt.Pdu.TrapObjectID, pkt.Pdu.VbList);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A datagram that cannot be received, decoded or handled is skipped;
                            // the host keeps listening for the next one.
                            m_log.ErrorFormat("Failed to handle SNMP trap message: {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-datagram handler, such as socket creation
                // or bind. The loop is over by then, and ServerThreadFailed is raised on this
                // thread.
                m_log.ErrorFormat("SNMP Trap host thread failed: {0}", ex);
                ServerThreadFailed?.Invoke(ex);
            }
            finally
            {
                // Closing here frees the port on every exit path, so a later Start can bind it
                // again.
                server?.Close();
            }
        }

    }
}
