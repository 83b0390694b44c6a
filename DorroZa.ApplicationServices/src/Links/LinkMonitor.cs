using System;
using System.Linq;
using System.Net;
using log4net;
using SnmpSharpNet;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.Links
{
    /// <summary>
    /// Has the task of monitoring link state changes on devices/ports in the Physical network of the current project,
    /// and notifying via <see cref="LinkChangedEvent" /> when that happens.
    /// </summary>
    public class LinkMonitor : ILinkMonitor
    {
        private static readonly Oid s_linkDownTrap = new Oid("1.3.6.1.6.3.1.1.5.3");
        private static readonly Oid s_linkUpTrap = new Oid("1.3.6.1.6.3.1.1.5.4");
        private static readonly Oid s_ifOperStatusOid = new Oid("1.3.6.1.2.1.2.2.1.8");
        private static readonly Oid s_ifIndexOid = new Oid("1.3.6.1.2.1.2.2.1.1");
        private readonly ILog m_log;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private IProject m_project;

        public LinkMonitor(ISnmpTrapHost snmpTrapHost, ILog log,
            IUIThreadSynchronizer uiThreadSynchronizer, IGlobalState globalState)
        {
            if (snmpTrapHost == null) throw new ArgumentNullException("snmpTrapHost");
            if (log == null) throw new ArgumentNullException("log");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (globalState == null) throw new ArgumentNullException("globalState");

            m_log = log;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            // The subscriptions made here are never removed, so the trap host and global state
            // keep this monitor alive.
            snmpTrapHost.TrapEvent += OnSnmpTrap;

            m_project = globalState.CurrentlyOpenProject;
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
        }

        /// <summary>
        /// Called whenever a the project changes.
        /// </summary>
        /// <param name="project"></param>
        private void OnProjectChanged(IProject project)
        {
            m_project = project;
        }

        /// <summary>
        /// This event is fired upon whenever the link status changes on a port.
        /// </summary>
        public event Action<DateTime, IPAddress, LldpPortId, LinkStatus> LinkChangedEvent;

        /// <summary>
        /// Handler for SNMP traps.
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="sender"></param>
        /// <param name="trapOid"></param>
        /// <param name="variableBindingCollection"></param>
        private void OnSnmpTrap(DateTime timestamp, IPAddress sender, Oid trapOid, VbCollection variableBindingCollection)
        {
            // Only the standard linkDown and linkUp trap OIDs are handled. All other traps are
            // dropped before any work is done.
            if (!trapOid.Equals(s_linkDownTrap) && !trapOid.Equals(s_linkUpTrap))
            {
                // Not a trap that we care about
                return;
            }

            // SingleOrDefault throws if a trap carries more than one ifOperStatus or ifIndex
            // binding. IsRootOf matches the column OID with any row suffix.
            var ifOperStatus = variableBindingCollection.SingleOrDefault(IsIfOperStatus);
            var ifIndex = variableBindingCollection.SingleOrDefault(IsIfIndex);
            if (ifOperStatus == null || ifIndex == null)
            {
                // The SNMP trap does not specify a port
                return;
            }

            // The status is decoded on the trap thread, before the switch to the UI thread. Only
            // the project lookup depends on UI-thread state.
            var linkStatus = MakeLinkStatus(sender, ifOperStatus);

            // We need to run this code on the main thread, as device IPs can change if the project changes on the UI thread
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                // The project may have been closed between receiving the trap and this callback
                // running.
                if (m_project == null)
                {
                    return;
                }

                // A sender that matches more than one node is ignored, because the port could not
                // be attributed to a single device.
                var candidateNodes = m_project.PhysicalNetwork.FindByIp(sender).ToArray();
                if (candidateNodes.Length == 0)
                {
                    // Sender doesn't match any devices (The IP could have been chenged on the terminal, remove device, etc.)
                    m_log.DebugFormat(
                        "Ignoring a link trap from an unknown device (sender = {0}). Trying project settings for SNMP read community.",
                        sender);
                    return;
                }
                if (candidateNodes.Length > 1)
                {
                    m_log.DebugFormat(
                        "Ignoring a link trap from a non unique sender address (sender = {0}). Candidates listed below.", sender);
                    foreach (var node in candidateNodes)
                    {
                        m_log.DebugFormat("Candidate: {0}", node.ChassisId);
                    }
                    return;
                }

                var port = candidateNodes[0].Ports
                    .FirstOrDefault(p => p.InterfaceIndex == (int)(Integer32)ifIndex.Value);
                if (port == null)
                {
                    m_log.DebugFormat(
                        "Ignoring a link trap for a port that cannot be found (sender = {0}, ifIndex = {1}). Candidates listed below.", sender, ifIndex);
                    return;
                }

                // Copying the delegate first means a handler removed on another thread cannot
                // leave a null to be invoked.
                var copy = LinkChangedEvent; // Defend against threading issues
                if (copy != null)
                {
                    copy(timestamp, sender, port.PortId, linkStatus);
                }
            }, false);
        }

        /// <summary>
        /// Whether <paramref name="vb" /> is a variable binding for "ifOperStatus", which is an SNMP MIB (RFC 2863).
        /// </summary>
        /// <param name="vb"></param>
        /// <returns></returns>
        private bool IsIfOperStatus(Vb vb)
        {
            return s_ifOperStatusOid.IsRootOf(vb.Oid);
        }

        /// <summary>
        /// Whether <paramref name="vb" /> is a variable binding for "ifIndex", which is an SNMP MIB (RFC 2863).
        /// </summary>
        /// <param name="vb"></param>
        /// <returns></returns>
        private bool IsIfIndex(Vb vb)
        {
            return s_ifIndexOid.IsRootOf(vb.Oid);
        }

        /// <summary>
        /// Create a <see cref="LinkStatus" /> from the received SNMP stuff.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ifOperStatus"></param>
        /// <returns></returns>
        private LinkStatus MakeLinkStatus(IPAddress sender, Vb ifOperStatus)
        {
            LinkStatus linkStatus;
            // Values 1 to 7 follow the ifOperStatus enumeration. Any other value is logged and
            // reported as Unknown instead of throwing.
            switch (((Integer32)ifOperStatus.Value).Value)
            {
                case 1:
                    linkStatus = LinkStatus.Up;
                    break;
                case 2:
                    linkStatus = LinkStatus.Down;
                    break;
                case 3:
                    linkStatus = LinkStatus.Testing;
                    break;
                case 4:
                    linkStatus = LinkStatus.Unknown;
                    break;
                case 5:
                    linkStatus = LinkStatus.Dormant;
                    break;
                case 6:
                    linkStatus = LinkStatus.NotPresent;
                    break;
                case 7:
                    linkStatus = LinkStatus.LowerLevelDown;
                    break;
                default:
                    m_log.ErrorFormat("Received unknown ifOperStatus (1.3.6.1.2.1.2.2.1.8) from {0}: {1}", sender, ifOperStatus.Value);
                    linkStatus = LinkStatus.Unknown;
                    break;
            }

            return linkStatus;
        }
    }
}
