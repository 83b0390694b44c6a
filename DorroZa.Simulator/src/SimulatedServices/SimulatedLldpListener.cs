/*
 * Simulates an LLDP listener by raising announcements built from the topology instead of capturing
 * frames. StartAsync starts a background thread that builds one announcement per DorroZa
 * connection in the physical network every 30 seconds until stopped. It builds them under a read
 * transaction and then raises AnnouncementEvent for each one. ListenForFrameOnInterface subscribes
 * to that event and waits for an announcement addressed to one local interface MAC. Dispose stops
 * the thread before releasing the stop event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedLldpListener : ILldpListener
    {
        /// <summary>
        /// Initialising from the const declared below works regardless of order, because a const is
        /// a compile-time value, not a static field assigned in sequence.
        /// </summary>
        private static readonly TimeSpan s_lldpAnnouncementInterval = TimeSpan.FromSeconds(LldpAnnouncementIntervalInSeconds);
        private const int LldpAnnouncementIntervalInSeconds = 30;

        private readonly ISimulatorApplication m_simulatorApplication;

        private Thread m_listenerThread;
        private readonly IDictionary<LldpChassisId, LldpInformation> m_lastAnnouncements = new Dictionary<LldpChassisId, LldpInformation>();
        /// <summary>
        /// Set to end the listener loop; StartListener resets it so that a stopped listener can be
        /// started again.
        /// </summary>
        private readonly ManualResetEvent m_dieEvent = new ManualResetEvent(false);

        public SimulatedLldpListener(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException("simulatorApplication");
            }
            m_simulatorApplication = simulatorApplication;
        }

        #region ILldpListener members

        public void Dispose()
        {
            // Stopping first ensures the thread is no longer waiting on the event when the event
            // is disposed.
            StopListener();
            m_dieEvent.Dispose();
        }

        public Task StartAsync()
        {
            // We do not have anything to do at the moment but to start the announcements
            StartListener();
            // Repeated calls start no extra thread, because StartListener returns early when one
            // exists. The returned task does nothing.
            return Task.Factory.StartNew(() => { });
        }

        public Task<LldpInformation> ListenForFrameOnInterface(MacAddress interfaceAddress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                using (var frameReceivedEvent = new ManualResetEvent(false))
                {
                    // The callback runs on the listener thread and stores the matching
                    // announcement before setting the event, so the value is in place once WaitAny
                    // returns index 0.
                    LldpInformation capturedLldpInformation = null;
                    Action<LldpInformation> callback =
                        lldpInformation =>
                        {
                            if (lldpInformation.LocalInterfaceMac == interfaceAddress)
                            {
                                capturedLldpInformation = lldpInformation;
                                frameReceivedEvent.Set();
                            }
                        };
                    // Only announcements raised after this subscription count. While the listener
                    // runs, the 40-second timeout is longer than the 30-second interval, so at
                    // least one announcement round falls within the wait.
                    AnnouncementEvent += callback;
                    try
                    {

                        var waitIndex = WaitHandle.WaitAny(new[] { frameReceivedEvent, cancellationToken.WaitHandle },
                                                           TimeSpan.FromSeconds(40)); // just beware that netblink is loosly based on 30 sec and the retries are collecting lldp
                        // WaitAny returns 0 for a frame, 1 for cancellation, or WaitTimeout after
                        // 40 seconds. The cancellation check below still throws if cancellation
                        // was requested, even when a frame also arrived.
                        if (waitIndex == WaitHandle.WaitTimeout)
                        {
                            throw new ApplicationException("LLDP frame never arrived on network interface. Cannot deduce neighbour!");
                        }

                        cancellationToken.ThrowIfCancellationRequested();
                        return capturedLldpInformation;
                    }
                    finally
                    {
                        // Unsubscribing in finally removes the handler whether the wait returned
                        // or threw, so later announcements no longer reach this call's event.
                        AnnouncementEvent -= callback;
                    }
                }
            }, cancellationToken);
        }

        public event Action<LldpInformation> AnnouncementEvent;

        public IEnumerable<LldpInformation> QueryLastAnnoncements(Func<LldpInformation, bool> query)
        {
            return m_lastAnnouncements.Values.Where(query).ToArray();
        }

        public bool IsWinPcapInstalled
        {
            get { return true; }
        }

        #endregion

        private void StartListener()
        {
            if (m_listenerThread != null)
            {
                return; //listener already started.
            }
            // Clears a stop signal left over from an earlier StopListener, which would otherwise
            // make the new thread exit at once.
            m_dieEvent.Reset();

            m_listenerThread = new Thread(ListenerThreadEntryPoint);
            try
            {
                m_listenerThread.Start();
            }
            catch
            {
                // If thread start fails for some reason, clean up the resources and rethrow.
                m_listenerThread = null;
                throw;
            }
        }

        private void StopListener()
        {
            if (m_listenerThread == null)
            {
                return; //listener not started
            }

            //Kill thread
            m_dieEvent.Set();
            // WaitOne wakes as soon as the event is set, so an idle thread exits immediately. A
            // thread that is busy finishes its current round first, and Join waits for it.
            m_listenerThread.Join();
            m_listenerThread = null;
        }

        private void ListenerThreadEntryPoint()
        {
            // WaitOne returns false on timeout, so a round runs every 30 seconds until the event
            // is set. The first round comes only after one full interval.
            while (!m_dieEvent.WaitOne(s_lldpAnnouncementInterval))
            {
                var connectedPorts = new List<LldpInformation>();

                using (m_simulatorApplication.BeginReadTransaction())
                {
                    foreach (var connection in m_simulatorApplication.Topology.PhysicalNetwork.DorroZaConnections)
                    {
                        // Each announcement expires 60 seconds after it is built (the interval
                        // plus 30), so it stays valid through one missed round.
                        connectedPorts.Add(new LldpInformation
                        {
                            ChassisId = LldpChassisId.MacAddress(connection.Device.BaseMac),
                            PortId = connection.Port.LldpPortId,
                            ExpiryTimeUtc = DateTime.UtcNow + TimeSpan.FromSeconds(LldpAnnouncementIntervalInSeconds + 30),
                            LocalInterfaceMac = connection.Interface.Mac,
                        });
                    }
                }

                // Emit events outside transaction
                foreach (var lldpInformation in connectedPorts)
                {
                    // Copying the event to a local means a handler removed between the null check
                    // and the call cannot cause a null reference.
                    var announcementEvent = AnnouncementEvent;
                    announcementEvent?.Invoke(lldpInformation);
                }
            }
        }
    }
}
