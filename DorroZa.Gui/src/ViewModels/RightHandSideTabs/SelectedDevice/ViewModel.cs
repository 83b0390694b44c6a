/*
 * Follows the network selection and keeps one detail view model for a single selected known
 * device. When the selection is not exactly one known device, the current detail view model is
 * disposed and cleared. Reselecting the same node keeps the current one; any other node gets a new
 * one from the factory, which then loads its configuration file list. If that node was last
 * contacted more than 10 seconds ago, a details update command is also run. Selected and
 * HasSelection expose the result.
 */
using System;
using System.Linq;
using System.Threading;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ISelectedViewModelFactory m_selectedViewModelFactory;
        private readonly ITimeProvider m_timeProvider;
        /// <summary>
        /// Holds the only live detail view model; each one being replaced is disposed before this
        /// field is overwritten.
        /// </summary>
        private ISelectedViewModel m_selectedViewModel;
        private readonly IUpdateDetailsCommandFactory m_updateDetailsCommandFactory;
        private readonly ILog m_log;
        private readonly ICommandRunnerService m_commandRunnerService;

        public ViewModel(ISelectedViewModelFactory selectedViewModelFactory, ISelectionService selectionService, ITimeProvider timeProvider, IUpdateDetailsCommandFactory updateDetailsCommandFactory, ILog log, ICommandRunnerService commandRunnerService)
        {
            if (selectedViewModelFactory == null) throw new ArgumentNullException(nameof(selectedViewModelFactory));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (timeProvider == null) throw new ArgumentNullException(nameof(timeProvider));
            if (updateDetailsCommandFactory == null) throw new ArgumentNullException(nameof(updateDetailsCommandFactory));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));

            m_selectedViewModelFactory = selectedViewModelFactory;
            m_timeProvider = timeProvider;
            m_updateDetailsCommandFactory = updateDetailsCommandFactory;
            m_log = log;
            m_commandRunnerService = commandRunnerService;
            selectionService.SelectedNetworkNodesChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged(System.Collections.Generic.IEnumerable<INetworkNode> @new)
        {
            // Nodes that are not known devices are filtered out, so one known device selected
            // together with other kinds of node still counts as a single selection.
            var nodes = @new.OfType<IKnownDeviceNode>().ToArray();
            if (nodes.Length != 1)
            {
                m_selectedViewModel?.Dispose();
                m_selectedViewModel = null;

                RaiseAllPropertiesChanged();
                return;
            }

            if (m_selectedViewModel != null)
            {
                // Reselecting the same node object keeps the existing instance and skips the
                // refresh and the property notifications.
                if (ReferenceEquals(m_selectedViewModel.NodeModel, nodes[0]))
                    return;

                m_selectedViewModel.Dispose();
                m_selectedViewModel = null;
            }

            var node = nodes[0];
            m_selectedViewModel = m_selectedViewModelFactory.Create(node);
            m_selectedViewModel.UpdateConfigurationFileList();

            // A refresh runs only when there is no IP conflict and the last contact is more than
            // 10 seconds old; for example, a contact 12 seconds ago triggers it, and one 8 seconds
            // ago does not.
            if (!node.IpConflict && m_timeProvider.UtcNow - node.LastContactUtc > TimeSpan.FromSeconds(10))
            {
                // An Inaccessible SNMP state is set back to Unknown before the update command
                // starts.
                if (node.SNMPReachable == AccessibilityState.Inaccessible)
                    node.SNMPReachable = AccessibilityState.Unknown;
                try
                {
                    // Exceptions thrown while starting the command are logged and do not stop the
                    // property notification below.
                    m_commandRunnerService.RunCommand(node, m_updateDetailsCommandFactory.Create(node, CancellationToken.None));
                }
                catch (Exception x)
                {
                    m_log.Error("Failed to refresh selected device", x);
                }
            }

            RaiseAllPropertiesChanged();
        }

        public ISelectedViewModel Selected => m_selectedViewModel;
        public bool HasSelection => m_selectedViewModel != null;
    }
}
