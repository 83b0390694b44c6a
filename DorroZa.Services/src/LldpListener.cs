/*
 * Captures LLDP frames through a pcap service, turns each into an LldpInformation, stores it keyed
 * by chassis ID and raises AnnouncementEvent for it. StartAsync must run first: it acquires a
 * capture handle filtered to EtherType 0x88cc whose callback is OnPacketArrival, and Dispose
 * releases that handle. QueryLastAnnoncements reads the stored announcements under the same lock
 * the callback writes them under. ListenForFrameOnInterface waits up to 50 seconds for the next
 * announcement heard on one local interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using PacketDotNet;
using PacketDotNet.Lldp;
using SharpPcap;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.Services {
    public partial class LldpListener : ILldpListener, IDisposable {
        private readonly ILog m_log;
        private readonly object m_lock = new object();
        /// <summary>
        /// A later frame replaces the entry for an equal chassis ID; nothing here removes entries,
        /// so expired ones stay until replaced.
        /// </summary>
        private readonly IDictionary<LldpChassisId, LldpInformation> m_lastAnnouncements = new Dictionary<LldpChassisId, LldpInformation>();
        private readonly IWinPcapService m_winPcapService;
        private readonly IThreadControl m_threadControl;
        /// <summary>
        /// Null until StartAsync acquires a handle, and null again after Dispose.
        /// </summary>
        private IWinPcapServiceHandle m_winPcapServiceHandle = null;

        public LldpListener(ILog log, IWinPcapService winPcapService, IThreadControl threadControl) {
            if (log == null) {
                throw new ArgumentNullException(nameof(log));
            }
            if (winPcapService == null) {
                throw new ArgumentNullException(nameof(winPcapService));
            }
            if (threadControl == null) {
                throw new ArgumentNullException(nameof(threadControl));
            }
            m_log = log;
            m_winPcapService = winPcapService;
            m_threadControl = threadControl;
        }

        public Task StartAsync() {
            return Task.Factory.StartNew(() => {
                // Capture starts only when the pcap service reports Ok; otherwise the task
                // completes with no handle and no announcements arrive. The null check keeps a
                // second call from acquiring another handle.
                if (m_winPcapService.PcapStatus == PcapStatus.Ok && m_winPcapServiceHandle == null) {
                    m_winPcapServiceHandle = m_winPcapService.AcquireServiceHandle("ether proto 0x88cc", OnPacketArrival);
                }
            });
        }

        public IEnumerable<LldpInformation> QueryLastAnnoncements(Func<LldpInformation, bool> query) {
            lock (m_lock) {
                // ToArray builds the results inside the lock, so callers enumerate a snapshot
                // rather than the live dictionary.
                return m_lastAnnouncements.Values.Where(query).ToArray();
            }
        }

        public event Action<LldpInformation> AnnouncementEvent;

        public void Dispose() {
            m_winPcapServiceHandle?.Dispose();
            m_winPcapServiceHandle = null;
        }

        /// <summary>
        /// Decodes one captured LLDP frame into an announcement, tagged with the MAC of the
        /// interface that captured it. Frames without chassis or port ID are skipped.
        /// </summary>
        private void OnPacketArrival(CaptureEventArgs e) {
            try {
                var lldp = Packet.ParsePacket(e.Packet.LinkLayerType, e.Packet.Data).Extract<LldpPacket>();
                // A frame with no LLDP packet, or captured by a device that is not a live device,
                // is dropped.
                var localMac = (e.Device as ILiveDevice)?.MacAddress;
                if (lldp == null || localMac == null) {
                    return;
                }
                // Only the first TLV of each type is used.
                var tlvs = lldp.Cast<Tlv>().ToList();
                var chassisId = tlvs.OfType<ChassisIdTlv>().FirstOrDefault();
                var portId = tlvs.OfType<PortIdTlv>().FirstOrDefault();
                if (chassisId == null || portId == null) {
                    return;
                }
                // A missing TTL TLV counts as 0 seconds, so the expiry equals the receive time.
                var timeToLive = tlvs.OfType<TimeToLiveTlv>().FirstOrDefault()?.Seconds ?? 0;
                FireAnnouncementEvent(new LldpInformation {
                    LocalInterfaceMac = new MacAddress(localMac.GetAddressBytes()),
                    ChassisId = LldpChassisIdUtils.CreateLldpChassisId(chassisId),
                    PortId = LldpPortIdUtils.CreateLldpPortId(portId),
                    TimeToLive = timeToLive,
                    ExpiryTimeUtc = DateTime.UtcNow.AddSeconds(timeToLive),
                    ManagementAddress = tlvs.OfType<ManagementAddressTlv>().FirstOrDefault()?.Address?.Address
                });
            } catch (Exception exception) {
                // A decoding error is logged and the frame dropped, so it does not escape the
                // capture callback.
                m_log.Warn("Could not decode an LLDP frame.", exception);
            }
        }

        /// <summary>
        /// Stores before raising, so handlers that query see the new entry, and the event is raised
        /// after the lock is released, so handlers do not run while holding it.
        /// </summary>
        private void FireAnnouncementEvent(LldpInformation lldpInformation) {
            lock (m_lock) {
                m_lastAnnouncements[lldpInformation.ChassisId] = lldpInformation;
            }
            AnnouncementEvent?.Invoke(lldpInformation);
        }

        /// <summary>
        /// Returns the first announcement heard on the interface with this MAC after the handler
        /// subscribes; stored announcements are not consulted. Throws ApplicationException when
        /// none comes within 50 seconds.
        /// </summary>
        public Task<LldpInformation> ListenForFrameOnInterface(MacAddress interfaceAddress, CancellationToken cancellationToken) {
            return Task.Run(() => {
                using (var manualResetEvent = new ManualResetEvent(false)) {
                    LldpInformation capturedLldpInformation = null;
                    Action<LldpInformation> localHandler = lldpInformation => {
                        // Announcements from other interfaces are ignored, and a later match can
                        // overwrite the captured value before the wait returns.
                        if (lldpInformation.LocalInterfaceMac == interfaceAddress) {
                            capturedLldpInformation = lldpInformation;
                            manualResetEvent.Set();
                        }
                    };

                    // Subscribing before waiting means a frame that arrives during the wait is
                    // seen.
                    AnnouncementEvent += localHandler;
                    try {
                        var result = m_threadControl.Wait(TimeSpan.FromSeconds(50), new WaitHandle[] {manualResetEvent}, cancellationToken);
                        // A WaitTimeout result is treated as no matching frame within 50 seconds.
                        if (result == WaitHandle.WaitTimeout) {
                            throw new ApplicationException("LLDP frame never arrived on network interface. Cannot deduce neighbour!");
                        } else {
                            // Any other result may come from cancellation, so the token is checked
                            // before the captured announcement is returned.
                            cancellationToken.ThrowIfCancellationRequested();
                            return capturedLldpInformation;
                        }
                    } finally {
                        // Unsubscribing on every exit path, before the using block disposes the
                        // reset event, keeps the handler from setting a disposed event.
                        AnnouncementEvent -= localHandler;
                    }
                }
            }, cancellationToken);
        }
    }
}
