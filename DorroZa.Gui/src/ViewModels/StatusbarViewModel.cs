/*
 * Keeps the status bar's four values in step with shared application state by listening to events
 * and raising property-change notifications, while the values themselves are computed on each
 * read. The constructor wires the project, selection, progress and idle events. OnProjectChanged
 * moves the node add and remove handlers from the old physical network to the new one.
 */
using System;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    /// <summary>
    /// Counts the nodes of the open project's physical network and the selected nodes, and shows
    /// the last progress text the application services reported; a null report clears it.
    /// </summary>
    public class StatusbarViewModel : WeViewModelBase, IStatusbarViewModel
    {
        private readonly ISelectionService m_selectionService;
        private readonly INetworkWideTaskRunner m_networkWideTaskRunner;
        /// <summary>
        /// Network of the open project whose node events are currently subscribed; null when no
        /// project is open or the project has no physical network.
        /// </summary>
        private INetwork m_network;
        /// <summary>
        /// Starts empty so Status is never null before the first progress report.
        /// </summary>
        private string m_status = "";

        public StatusbarViewModel(IGlobalState globalState, ISelectionService selectionService, IStatusReporter statusReporter,
                                  INetworkWideTaskRunner networkWideTaskRunner)
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
            if (statusReporter == null) throw new ArgumentNullException(nameof(statusReporter));
            if (networkWideTaskRunner == null) throw new ArgumentNullException(nameof(networkWideTaskRunner));

            m_selectionService = selectionService;
            m_networkWideTaskRunner = networkWideTaskRunner;

            // The handler is attached first so that a project opened later is picked up, and the
            // direct call after it wires the project already open, if any.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            OnProjectChanged(globalState.CurrentlyOpenProject);
            selectionService.SelectedNetworkNodesChanged += nodes => RaisePropertyChanged(nameof(NumSelected));
            statusReporter.ProgressEvent += OnProgress;
            networkWideTaskRunner.IsIdleChanged += () => RaisePropertyChanged(nameof(IsIdle));
        }

        public int NumNodes => m_network?.NodeCount ?? 0;

        public int NumSelected => m_selectionService.SelectedNetworkNodes?.Count() ?? 0;

        public string Status => m_status;

        public bool IsIdle => m_networkWideTaskRunner.IsIdle;

        private void OnProjectChanged(IProject project)
        {
            // Detaching from the previous network stops its node events from raising NumNodes
            // after the project has changed.
            if (m_network != null)
            {
                m_network.NodeAdded -= OnNodeCountChanged;
                m_network.NodeRemoved -= OnNodeCountChanged;
            }
            m_network = project?.PhysicalNetwork;
            if (m_network != null)
            {
                m_network.NodeAdded += OnNodeCountChanged;
                m_network.NodeRemoved += OnNodeCountChanged;
            }
            RaisePropertyChanged(nameof(NumNodes));
            // A new project also changes which selected nodes apply, so NumSelected is refreshed
            // too.
            RaisePropertyChanged(nameof(NumSelected));
        }

        private void OnNodeCountChanged(INetwork network, INetworkNode node)
        {
            RaisePropertyChanged(nameof(NumNodes));
        }

        private void OnProgress(StatusProgressEvent progress)
        {
            // A null report, or one whose ToString returns null, sets Status to the empty string.
            m_status = progress?.ToString() ?? "";
            RaisePropertyChanged(nameof(Status));
        }
    }
}
