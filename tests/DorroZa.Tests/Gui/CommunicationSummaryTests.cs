/*
 * Checks the communication summary view model against the simulator that JobKit sets up. A wrapper
 * around the simulator's device query counts the summary requests. A test selection service raises
 * the change events that start a query. WaitFor polls a condition under a time limit, and the
 * assertions then check idleness or the number of requests. Each test gets its own JobKit, which
 * is disposed after the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Tests.Jobs;
using log4net;
using Xunit;
using CommunicationSummary = DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary;

namespace DorroZa.Tests.Gui
{
    /// <summary>
    /// Job 61 from the bottom tab's view model, joined to the simulator as JobKit joins it.
    /// </summary>
    public class CommunicationSummaryTests : IDisposable
    {
        private readonly JobKit m_jobs = new JobKit();
        private readonly Selection m_selection = new Selection();
        /// <summary>
        /// Replaced by every Create call, so the count always belongs to the latest view model and
        /// starts at zero.
        /// </summary>
        private CountingQuery m_query;

        public void Dispose() => m_jobs.Dispose();

        /// <summary>
        /// The view model gets the counting query, the test selection, a private messenger, and the
        /// kit's UI thread and command runner. The dialog and CSV services come from GuiKit.Unused.
        /// </summary>
        private CommunicationSummary.ViewModel Create()
        {
            m_query = new CountingQuery(m_jobs.Get<IDeviceQuery>());
            return new CommunicationSummary.ViewModel(m_query, m_selection, new GalaSoft.MvvmLight.Messaging.Messenger(),
                m_jobs.Get<IUIThreadSynchronizer>(), GuiKit.Unused<DorroZa.Gui.IDialogService>(), LogManager.GetLogger(typeof(CommunicationSummaryTests)),
                GuiKit.Unused<ICsvIo>(), m_jobs.Get<ICommandRunnerService>());
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds or the time runs out. It never throws; the
        /// caller's assertion decides whether the wait was long enough.
        /// </summary>
        private static void WaitFor(Func<bool> condition, TimeSpan patience)
        {
            var deadline = DateTime.UtcNow + patience;
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
        }

        [Fact]
        public void Job61_SummaryOfADeviceThatDoesNotAnswerLeavesTheViewIdle()
        {
            // The node is added to the project after discovery has run.
            m_jobs.Discover();
            var gone = m_jobs.Kit.AddDevice("192.168.2.250");
            var viewModel = Create();
            // The view model is unpaused before the selection, so the selection change starts a
            // summary query at once.
            viewModel.IsPaused = false;

            m_selection.Select(gone);

            // The test passes only if IsIdle becomes true within 30 seconds of selecting the node.
            WaitFor(() => viewModel.IsIdle, TimeSpan.FromSeconds(30));
            Assert.True(viewModel.IsIdle);
        }

        [Fact]
        public void Job61_ARepeatingIntervalChosenWhilePausedPollsOnlyAfterResuming()
        {
            m_jobs.Discover();
            var viewModel = Create();
            // IsPaused is not set before this point, so the interval below is chosen in the view
            // model's starting state.
            m_selection.Select(m_jobs.Node("redfox"));

            viewModel.SelectedRefreshInterval = viewModel.AvailableRefreshIntervals.First(i => i.Seconds == TimeSpan.FromSeconds(5d));
            // Gives any early poll up to 2 seconds to show itself. The expected outcome is a
            // timeout with a count of zero.
            WaitFor(() => m_query.Summaries > 0, TimeSpan.FromSeconds(2));
            var whilePaused = m_query.Summaries;
            viewModel.IsPaused = false;
            WaitFor(() => m_query.Summaries > 0, TimeSpan.FromSeconds(30));
            var afterResuming = m_query.Summaries;
            // Pausing again stops the repeating polls before the kit is disposed.
            viewModel.IsPaused = true;

            Assert.Equal(0, whilePaused);
            Assert.True(afterResuming > 0);
        }

        /// <summary>
        /// Select replaces the selection and raises SelectedNetworkNodesChanged, so the view model
        /// reacts as it would to a user's choice.
        /// </summary>
        private sealed class Selection : ISelectionService
        {
            private INetworkNode[] m_nodes = new INetworkNode[0];
            public IEnumerable<INetworkNode> SelectedNetworkNodes => m_nodes;
            public event Action<IEnumerable<INetworkNode>> SelectedNetworkNodesChanged;
            public IEnumerable<INode> SelectedLayeredNodes => new INode[0];
            public event Action<IEnumerable<INode>> SelectedLayeredNodesChanged { add { } remove { } }
            public bool MultiSelectEnabled => true;
            public void Select(params INetworkNode[] nodes) { m_nodes = nodes; SelectedNetworkNodesChanged?.Invoke(nodes); }
        }

        /// <summary>
        /// The simulator's device query, counting the summaries asked of it.
        /// </summary>
        private sealed class CountingQuery : IDeviceQuery
        {
            private readonly IDeviceQuery m_query;
            private int m_summaries;
            public CountingQuery(IDeviceQuery query) { m_query = query; }
            /// <summary>
            /// Increments happen through Interlocked on the thread that runs the query.
            /// Volatile.Read makes the latest count visible to the test thread.
            /// </summary>
            public int Summaries => Volatile.Read(ref m_summaries);
            /// <summary>
            /// All members except GetCommunicationSummary pass their arguments through to the
            /// wrapped query unchanged.
            /// </summary>
            public IpConfigDetails GetDetails(IPAddress ip, MacAddress mac) => m_query.GetDetails(ip, mac);
            public void ConfigSet(IPAddress ip, MacAddress mac, IPAddress newIp, IPAddress newNetmask, string hostname, string location, IPAddress gateway) =>
                m_query.ConfigSet(ip, mac, newIp, newNetmask, hostname, location, gateway);
            public IList<DorroZa.Services.LldpConnectionItem> GetConnections(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken) =>
                m_query.GetConnections(snmpCommunity, deviceIp, cancellationToken);
            public CommunicationDetails GetCommunicationDetails(string snmpCommunity, IPAddress deviceIp, DorroZa.Services.Port localPort, CancellationToken cancellationToken) =>
                m_query.GetCommunicationDetails(snmpCommunity, deviceIp, localPort, cancellationToken);
            public IList<DorroZa.Services.CommunicationSummary> GetCommunicationSummary(string snmpCommunity, IPAddress deviceIp, IList<DorroZa.Services.Port> localPorts, CancellationToken cancellationToken)
            {
                Interlocked.Increment(ref m_summaries);
                return m_query.GetCommunicationSummary(snmpCommunity, deviceIp, localPorts, cancellationToken);
            }
            public DeviceDetails GetBasicUnitData(IPAddress peer, string readCommunity, CancellationToken cancellationToken) =>
                m_query.GetBasicUnitData(peer, readCommunity, cancellationToken);
        }
    }
}
