/*
 * Discovers devices on the open project's physical network when announcements arrive from SNMP
 * traps, LLDP announcements or the SD/mDNS device scanner. Each announcement first goes to the UI
 * thread, where the project's known device addresses are read. A background task then walks LLDP
 * remote management address tables over SNMP, depth-first from the announced address, and passes
 * every address it visits to an ICMP scan. Listeners are attached while the open project has
 * AutoDiscoverUnits set. Switching projects cancels discoveries still running, through a
 * cancellation token source that is replaced for each project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using SnmpSharpNet;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Discovery;
using DorroZa.Common;
using DorroZa.Common.Snmp;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Discovery.SdMdns;
using IDeviceScanner = DorroZa.Services.Discovery.SdMdns.IDeviceScanner;

namespace DorroZa.Controllers
{
    public class AutoDiscoveryController : IAutoDiscoveryController
    {
        /// <summary>
        /// Checks every dependency, subscribes to project switches and adopts the current project
        /// without attaching listeners; Start or a later project change attaches them.
        /// </summary>
        public AutoDiscoveryController(IGlobalState globalState,
                                       ISnmpTrapHost snmpTrapHost,
                                       IUIThreadSynchronizer uiThreadSynchronizer,
                                       IHighLevelSnmpClient highLevelSnmpClient,
                                       IService discoveryService,
                                       ILog log,
                                       ILldpListener lldpListener,
                                       IDorroZaNodeFactory dorroZaNodeFactory,
                                       ILocalInterface localInterface,
                                       IDeviceScanner deviceScanner)
        {
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (snmpTrapHost == null) throw new ArgumentNullException("snmpTrapHost");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (highLevelSnmpClient == null) throw new ArgumentNullException("highLevelSnmpClient");
            if (discoveryService == null) throw new ArgumentNullException("discoveryService");
            if (log == null) throw new ArgumentNullException("log");
            if (lldpListener == null) throw new ArgumentNullException("lldpListener");
            if (dorroZaNodeFactory == null) throw new ArgumentNullException("dorroZaNodeFactory");
            if (localInterface == null) throw new ArgumentNullException("localInterface");
            if (deviceScanner == null) throw new ArgumentNullException("deviceScanner");
            m_snmpTrapHost = snmpTrapHost;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_highLevelSnmpClient = highLevelSnmpClient;
            m_discoveryService = discoveryService;
            m_log = log;
            m_lldpListener = lldpListener;
            m_dorroZaNodeFactory = dorroZaNodeFactory;
            m_localInterface = localInterface;
            m_deviceScanner = deviceScanner;
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            SetProject(globalState.CurrentlyOpenProject);
        }

        private void OnProjectChanged(IProject project)
        {
            // Listeners follow the new project's auto discovery setting, and are stopped when no
            // project is open.
            var enable = project != null && project.Settings.AutoDiscoverUnits;
            // The project is set before the listeners start, so handlers read the new m_project;
            // if the project is unchanged, SetProject returns early but the listeners still follow
            // its setting.
            SetProject(project);
            if (enable)
                StartListeners();
            else
                StopListeners();
        }

        private void SetProject(IProject project)
        {
            // Setting the same project again, including null to null, keeps the token source, so
            // running discoveries continue.
            if (m_project == project)
                return;
            // Discoveries for the previous project captured this source's token, so cancelling it
            // ends them.
            if (m_cancellationTokenSourceForAutoDiscovery != null)
                m_cancellationTokenSourceForAutoDiscovery.Cancel();
            if (m_project != null)
                m_project.SettingsChanged -= OnProjectSettingsChanged;
            m_project = project;
            if (m_project != null)
                m_project.SettingsChanged += OnProjectSettingsChanged;
            // Each project gets a fresh source, so discoveries started for it receive an
            // uncancelled token.
            m_cancellationTokenSourceForAutoDiscovery = new CancellationTokenSource();
        }

        public void Start()
        {
            if (m_project != null && m_project.Settings.AutoDiscoverUnits)
                StartListeners();
        }

        /// <summary>
        /// True from StartListeners until StopListeners, since only those two methods set the
        /// subscription.
        /// </summary>
        public bool IsReady { get { return m_listenSubscription != null; } }

        /// <summary>
        /// Does nothing when the listeners are already started, so the event handlers and the
        /// subscription are attached only once.
        /// </summary>
        private void StartListeners()
        {
            if (m_listenSubscription != null) return;
            m_snmpTrapHost.TrapEvent += OnTrapEvent;
            m_lldpListener.AnnouncementEvent += OnLldpAnnouncement;
            m_listenSubscription = m_deviceScanner.ListenForAnnouncements(OnSdMdnsAnnouncement);
        }

        private void StopListeners()
        {
            if (m_listenSubscription != null)
            {
                m_listenSubscription.Dispose();
                m_listenSubscription = null;
            }
            m_snmpTrapHost.TrapEvent -= OnTrapEvent;
            m_lldpListener.AnnouncementEvent -= OnLldpAnnouncement;
        }

        /// <summary>
        /// Dropping the project cancels running discoveries and detaches from the project's
        /// settings changes.
        /// </summary>
        public void Dispose()
        {
            SetProject(null);
        }

        private void OnProjectSettingsChanged(IProjectSettings oldSettings, IProjectSettings newSettings)
        {
            // Edits to other settings leave the listeners as they are; only a change to
            // AutoDiscoverUnits starts or stops them.
            if (oldSettings.AutoDiscoverUnits == newSettings.AutoDiscoverUnits) return;
            if (newSettings.AutoDiscoverUnits)
                StartListeners();
            else
                StopListeners();
        }

        private void OnSdMdnsAnnouncement(ScannedDevice scannedDevice)
        {
            Discover(scannedDevice.IPAddress);
        }

        private void OnTrapEvent(DateTime timestamp, IPAddress peerAddress, Oid trapOid, VbCollection variableBindings)
        {
            // Traps with any other OID are ignored; a matching trap starts discovery from the
            // trap's sender address.
            if (!trapOid.Equals(s_lldpRemTablesChanged)) return;
            Discover(peerAddress);
        }

        private void OnLldpAnnouncement(LldpInformation lldpInformation)
        {
            // Without a management address there is nothing to query over SNMP, so the
            // announcement is dropped.
            if (lldpInformation.ManagementAddress == null) return;
            // The callback runs on the background task only after the walk finishes without error
            // or cancellation, then posts back to the UI thread before it touches the project.
            Discover(lldpInformation.ManagementAddress, () =>
            {
                m_uiThreadSynchronizer.CallAsync(() =>
                {
                    // The project may have been closed between the walk and this callback.
                    if (m_project == null) return;
                    // At most one IDorroZaNode is created per project; later announcements add
                    // nothing once one exists.
                    if (m_project.PhysicalNetwork.Nodes.Any(n => n is IDorroZaNode))
                        return;
                    // Check if this was received on a known local interface.
                    if (
                        !m_localInterface.Enumerate()
                            .Any(i => i.Mac == lldpInformation.LocalInterfaceMac))
                    {
                        // No node is created when the receiving interface is unknown; the next
                        // announcement is checked again.
                        m_log.Error(
                            String.Format("Received LLDP information on unknown local interface (MAC: {0})",
                                lldpInformation.LocalInterfaceMac));
                    }
                    else
                    {
                        var node = m_dorroZaNodeFactory.Create(m_project.PhysicalNetwork);
                        m_project.PhysicalNetwork.AddOrUpdateNode(node, true);
                    }
                });
            });
        }

        private void Discover(IPAddress ipAddress, Action afterDiscoverCallback = null)
        {
            // Project state is read on the UI thread, and the known addresses are copied into a
            // set that the background walk then uses instead of the live node list.
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                if (m_project == null) return;
                var knownAddresses =
                    new HashSet<IPAddress>(m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>().Select(n => n.IPAddress));
                // For an address that is already known nothing starts, and afterDiscoverCallback
                // does not run either, so an LLDP announcement from a known address adds no
                // DorroZa node.
                if (knownAddresses.Contains(ipAddress))
                    return;
                Discover(knownAddresses, ipAddress, afterDiscoverCallback);
            });
        }

        private void Discover(HashSet<IPAddress> knownAddresses, IPAddress ipAddress, Action afterDiscoverCallback)
        {
            // The project and token are captured on the UI thread before Task.Run, so a later
            // project switch does not change what this task works on and reaches it only through
            // cancellation.
            var project = m_project;
            var cancellationToken = m_cancellationTokenSourceForAutoDiscovery.Token;
            // Because the token is passed in, a task cancelled before it starts never runs.
            // Cancellation is swallowed, other failures are logged, and in both cases the callback
            // is skipped.
            Task.Run(
               () =>
               {
                   try
                   {
                       Discover(project, knownAddresses, ipAddress, cancellationToken);
                       if (afterDiscoverCallback != null) afterDiscoverCallback();
                   }
                   catch (OperationCanceledException)
                   {
                   }
                   catch (Exception exception)
                   {
                       m_log.Error("Auto discovery failed.", exception);
                   }
               }, cancellationToken);
        }

        /// <summary>
        /// Uses a stack, so the walk is depth-first. For example, A returns B and C; C is popped
        /// and queried before B. Known or already visited addresses are skipped, so each address is
        /// queried at most once. An address whose query fails still counts as visited and is passed
        /// to the ping scan.
        /// </summary>
        private void Discover(IProject project, HashSet<IPAddress> knownAddresses, IPAddress initialAddress, CancellationToken cancellationToken)
        {
            var addressesToDiscover = new Stack<IPAddress>();
            var discovered = new HashSet<IPAddress>();
            addressesToDiscover.Push(initialAddress);
            while (addressesToDiscover.Count > 0)
            {
                // Cancellation is checked before every address, so a project switch stops the walk
                // between queries.
                cancellationToken.ThrowIfCancellationRequested();
                var address = addressesToDiscover.Pop();
                if (knownAddresses.Contains(address)) continue;
                if (discovered.Contains(address)) continue;
                discovered.Add(address);
                try
                {
                    // Distinct removes repeated rows for one address in a table. A row that
                    // IPAddress.Parse rejects throws here inside the try, because the foreach
                    // enumerates the Select, and it is logged as a failure for the queried
                    // address.
                    var lldpAddresses =
                        m_highLevelSnmpClient.QueryTable<LldpRemManAddrTable>(project.Settings.SnmpReadCommunity,
                            address, cancellationToken)
                            .Select(GetRemManAddr).Distinct();
                    foreach (var lldpAddress in lldpAddresses)
                        addressesToDiscover.Push(lldpAddress);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so that cancellation ends the whole walk instead of being logged as
                    // one address's failure.
                    throw;
                }
                catch (Exception exception)
                {
                    m_log.Error(String.Format("Failed to autodiscover {0}", address), exception);
                    // Intentionally not pushing back on the stack to avoid looping over troublemaking addresses
                }
            }
            // The ICMP scan runs only when at least one address was visited.
            if (discovered.Any())
                PingScan(project, discovered, cancellationToken);
        }

        private IPAddress GetRemManAddr(LldpRemManAddrTable lldpRemManAddrTable)
        {
            return
                IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", lldpRemManAddrTable.AddrOctet1, lldpRemManAddrTable.AddrOctet2,
                    lldpRemManAddrTable.AddrOctet3, lldpRemManAddrTable.AddrOctet4));
        }

        private void PingScan(IProject project, IEnumerable<IPAddress> addresses, CancellationToken cancellationToken)
        {
            try
            {
                // Nothing starts if the project was switched after the walk finished.
                cancellationToken.ThrowIfCancellationRequested();
                // The scan is started but not awaited, so the walk returns at once. Failures are
                // logged in the continuation; if the token is cancelled, the continuation is
                // cancelled as well and nothing is logged.
                m_discoveryService.ScanIcmp(project.PhysicalNetwork, addresses, cancellationToken)
                    .ContinueWith(t =>
                    {
                        if (t.Exception != null)
                            m_log.Error("ICMP scan failed", t.Exception);
                    }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Compared with each trap's OID in OnTrapEvent.
        /// </summary>
        private static readonly Oid s_lldpRemTablesChanged = new Oid("1.0.8802.1.1.2.0.0.1");

        private readonly ISnmpTrapHost m_snmpTrapHost;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IHighLevelSnmpClient m_highLevelSnmpClient;
        private readonly IService m_discoveryService;
        private readonly ILog m_log;
        private readonly ILldpListener m_lldpListener;
        private IProject m_project;
        /// <summary>
        /// Replaced on every project change; each discovery captures the token it had at start.
        /// </summary>
        private CancellationTokenSource m_cancellationTokenSourceForAutoDiscovery;
        private readonly IDorroZaNodeFactory m_dorroZaNodeFactory;
        private readonly ILocalInterface m_localInterface;
        private readonly IDeviceScanner m_deviceScanner;
        /// <summary>
        /// Non-null while listeners are attached; IsReady and StartListeners rely on this.
        /// </summary>
        private IDisposable m_listenSubscription;
    }
}
