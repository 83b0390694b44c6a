/*
 * Mirrors the open project's physical network into a GraphX graph of node and connection view
 * models. It subscribes to the network's add, replace and remove events, turns each one into a
 * vertex or edge change, raises its own per-item events and registers undo actions with the action
 * manager. When the open project changes, it rebuilds the whole graph with per-item events
 * suppressed through m_eventsAreFrozen and raises GraphWasReset once instead. It also configures
 * the layout core from app settings, answers pan requests that arrive over the messenger, and
 * exposes commands for auto layout, undo, redo, clearing and adding devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using QuikGraph;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Discovery;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.Messages;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;


namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// The vertex and edge store bound to the view; every vertex it drops is disposed through
        /// OnVertexRemoved.
        /// </summary>
        private readonly IGraph m_graph;
        private readonly IAppSettings m_appSettings;
        private readonly IDialogService m_dialogService;
        private readonly IMessenger m_messenger;
        private readonly IVendorDeviceNodeViewModelFactory m_vendorDeviceNodeViewModelFactory;
        private readonly IOemDeviceNodeViewModelFactory m_oemDeviceNodeViewModelFactory;
        private readonly IUnknownDeviceNodeViewModelFactory m_unknownDeviceNodeViewModelFactory;
        private readonly IDorroZaNodeViewModelFactory m_dorroZaNodeViewModelFactory;
        private readonly IDorroZaConnectionViewModelFactory m_dorroZaConnectionViewModelFactory;
        private readonly IAggregatePortConnectionViewModelFactory m_aggregatePortConnectionViewModelFactory;
        private readonly IActionManager m_actionManager;
        private readonly INetworkWideTaskRunner m_networkWideTaskRunner;
        /// <summary>
        /// Project whose physical network is currently hooked. It is replaced in OnProjectChanged
        /// and may be null, which HookNetworkChanges, UnhookNetworkChanges and the Can* checks
        /// tolerate.
        /// </summary>
        private IProject m_project;
        /// <summary>
        /// While true, NodeAdded, NodeRemoved, ConnectionAdded and ConnectionRemoved are not
        /// raised. It is set around bulk rebuilds and clears, which end with a single
        /// GraphWasReset. Undo registration ignores this flag.
        /// </summary>
        private bool m_eventsAreFrozen;
        /// <summary>
        /// Created on first access, so AddDevice returns the same command instance every time.
        /// </summary>
        private ICommand m_addDeviceCommand;


        //=================================================================================

        public ViewModel(IGlobalState globalState,
                         IAppSettings appSettings,
                         IDialogService dialogService,
                         IMessenger messenger,
                         IDeviceQuery deviceQuery,
                         IDeviceScanner deviceScanner,
                         ILogicCoreFactory logicCoreFactory,
                         IGraphFactory graphFactory,
                         IActionManager actionManager,
                         IVendorDeviceNodeViewModelFactory vendorDeviceNodeViewModelFactory,
                         IOemDeviceNodeViewModelFactory oemDeviceNodeViewModelFactory,
                         IUnknownDeviceNodeViewModelFactory unknownDeviceNodeViewModelFactory,
                         IDorroZaConnectionViewModelFactory dorroZaConnectionViewModelFactory,
                         IAggregatePortConnectionViewModelFactory aggregatePortConnectionViewModelFactory,
                         IDorroZaNodeViewModelFactory dorroZaNodeViewModelFactory,
                         INetworkWideTaskRunner networkWideTaskRunner)
        {
            // Every dependency is checked up front, so a missing one fails at construction instead
            // of at first use.
            if (globalState == null)
            {
                throw new ArgumentNullException("globalState");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
            }

            if (messenger == null)
            {
                throw new ArgumentNullException("messenger");
            }

            if (deviceQuery == null)
            {
                throw new ArgumentNullException("deviceQuery");
            }

            if (deviceScanner == null)
            {
                throw new ArgumentNullException("deviceScanner");
            }

            if (logicCoreFactory == null)
            {
                throw new ArgumentNullException("logicCoreFactory");
            }

            if (graphFactory == null)
            {
                throw new ArgumentNullException("graphFactory");
            }

            if (actionManager == null)
            {
                throw new ArgumentNullException("actionManager");
            }

            if (vendorDeviceNodeViewModelFactory == null)
            {
                throw new ArgumentNullException("vendorDeviceNodeViewModelFactory");
            }

            if (oemDeviceNodeViewModelFactory == null)
            {
                throw new ArgumentNullException("oemDeviceNodeViewModelFactory");
            }

            if (unknownDeviceNodeViewModelFactory == null)
            {
                throw new ArgumentNullException("unknownDeviceNodeViewModelFactory");
            }

            if (dorroZaConnectionViewModelFactory == null)
            {
                throw new ArgumentNullException("dorroZaConnectionViewModelFactory");
            }

            if (aggregatePortConnectionViewModelFactory == null)
            {
                throw new ArgumentNullException("aggregatePortConnectionViewModelFactory");
            }

            if (dorroZaNodeViewModelFactory == null)
            {
                throw new ArgumentNullException("dorroZaNodeViewModelFactory");
            }

            if (networkWideTaskRunner == null)
            {
                throw new ArgumentNullException("networkWideTaskRunner");
            }

            m_actionManager = actionManager;
            m_vendorDeviceNodeViewModelFactory = vendorDeviceNodeViewModelFactory;
            m_oemDeviceNodeViewModelFactory = oemDeviceNodeViewModelFactory;
            m_unknownDeviceNodeViewModelFactory = unknownDeviceNodeViewModelFactory;
            m_dorroZaConnectionViewModelFactory = dorroZaConnectionViewModelFactory;
            m_aggregatePortConnectionViewModelFactory = aggregatePortConnectionViewModelFactory;
            m_dorroZaNodeViewModelFactory = dorroZaNodeViewModelFactory;
            m_networkWideTaskRunner = networkWideTaskRunner;

            m_project = globalState.CurrentlyOpenProject;
            // Later project switches go through OnProjectChanged, which unhooks the previous
            // network before hooking the next one.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            // This only subscribes to network events; the graph is filled from the network by
            // OnProjectChanged.
            HookNetworkChanges(m_project);

            m_dialogService = dialogService;
            m_messenger = messenger;

            m_graph = graphFactory.Create();

            // Ties disposal to graph removal, so any path that removes a vertex, whether
            // RemoveVertex or RemoveVertexIf, also disposes its view model.
            m_graph.VertexRemoved += OnVertexRemoved;

            ILogicCore core = logicCoreFactory.Create(m_graph);
            // Defaults are KK layout capped at 100 iterations, FSA overlap removal with horizontal
            // and vertical gaps of 50, no edge routing, and synchronous computation on the calling
            // thread.
            core.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.KK;
            core.DefaultLayoutAlgorithmParams = core.AlgorithmFactory.CreateLayoutParameters(
                GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.KK);
            ((GraphX.PCL.Logic.Algorithms.LayoutAlgorithms.KKLayoutParameters)(core.DefaultLayoutAlgorithmParams)).MaxIterations = 100;

            core.DefaultOverlapRemovalAlgorithm = GraphX.PCL.Common.Enums.OverlapRemovalAlgorithmTypeEnum.FSA;
            core.DefaultOverlapRemovalAlgorithmParams = core.AlgorithmFactory.CreateOverlapRemovalParameters(
                GraphX.PCL.Common.Enums.OverlapRemovalAlgorithmTypeEnum.FSA);
            ((GraphX.PCL.Logic.Algorithms.OverlapRemoval.OverlapRemovalParameters)(core.DefaultOverlapRemovalAlgorithmParams)).HorizontalGap = 50;
            ((GraphX.PCL.Logic.Algorithms.OverlapRemoval.OverlapRemovalParameters)(core.DefaultOverlapRemovalAlgorithmParams)).VerticalGap = 50;

            core.DefaultEdgeRoutingAlgorithm = GraphX.PCL.Common.Enums.EdgeRoutingAlgorithmTypeEnum.None;
            core.AsyncAlgorithmCompute = false;

            // Must be assigned before SetLayoutAlgorithm below, because that method writes to
            // TheCore.DefaultLayoutAlgorithm.
            this.TheCore = core;

            // Set layout based on settings
            this.m_appSettings = appSettings;
            // Overrides the KK default when the stored setting names another listed algorithm; an
            // unrecognised name keeps KK.
            SetLayoutAlgorithm(this.m_appSettings.LayoutAlgorithmType);
            
            // Listen for settings changes
            messenger.Register<SettingsChangedMsg>(this, OnSettingsChanged);

            // Listen for Pan messages
            messenger.Register<PanToNodeRequestMsg>(this, OnPanToNode);
            // All three handlers use this view model as recipient. A settings change re-reads the
            // layout name, and pan messages are turned into the PanTo events.
            messenger.Register<PanToFilteredNodesRequestMsg>(this, OnPanToFilteredNodes);

        }

        /// <summary>
        /// Clears the graph, moves the event hooks from the old network to the new one, then adds
        /// every node and connection with per-item events frozen.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            // remove all existing vertexes (aka nodes) in the graph
            // the selection should be empty now
            RemoveVertexIf(x => true);
            // remove all exiting edges in the graph
            this.Graph.RemoveEdgeIf(x => true);

            // Unhooking before the switch stops the old network's events from reaching this graph.
            UnhookNetworkChanges(m_project);
            m_project = project;
            HookNetworkChanges(m_project);

            m_eventsAreFrozen = true;
            try
            {
                // Nodes are added before connections because AddConnection looks up its endpoint
                // vertices with FindNode.
                foreach (var node in m_project.PhysicalNetwork.Nodes)
                {
                    AddNode(node);
                }

                foreach (var connection in m_project.PhysicalNetwork.Connections)
                {
                    AddConnection(connection);
                }
            }
            finally
            {
                // Inside finally, so the freeze is lifted and GraphWasReset fires even if an
                // unknown node or connection type makes AddNode or AddConnection throw.
                // NewDevicesFoundMessage is sent only when the new project is non-null and has at
                // least one node.
                m_eventsAreFrozen = false;
                GraphWasReset?.Invoke();

                // Send discovery message if node count > 0
                if (project?.PhysicalNetwork.Nodes.Any() == true)
                    m_messenger.Send(new NewDevicesFoundMessage());
            }
        }

        /// <summary>
        /// Raised once after a bulk rebuild or clear, in place of the per-item events suppressed
        /// while frozen.
        /// </summary>
        public event Action GraphWasReset;

        private void HookNetworkChanges(IProject project)
        {
            // A null project is skipped; otherwise all six node and connection change events are
            // subscribed.
            if (project == null)
            {
                return;
            }

            project.PhysicalNetwork.NodeAdded += OnNetworkNodeAdded;
            project.PhysicalNetwork.NodeReplaced += OnNetworkNodeReplaced;
            project.PhysicalNetwork.NodeRemoved += OnNetworkNodeRemoved;

            project.PhysicalNetwork.ConnectionAdded += OnNetworkConnectionAdded;
            project.PhysicalNetwork.ConnectionReplaced += OnNetworkConnectionReplaced;
            project.PhysicalNetwork.ConnectionRemoved += OnNetworkConnectionRemoved;
        }

        /// <summary>
        /// Raised by the AutoLayout command; the subscriber performs the actual layout.
        /// </summary>
        public event Action AutoLayoutRequested;
        private void OnNetworkNodeAdded(INetwork network, INetworkNode node)
        {
            UpdateForNetworkNodeAdded(network, node, true);
        }

        /// <summary>
        /// The flag is false when this runs as part of a replacement, so the replacement undoes as
        /// one ReplaceDeviceAction instead of separate add and delete steps.
        /// </summary>
        private void UpdateForNetworkNodeAdded(INetwork network, INetworkNode node, bool registerActionForUndo)
        {
            var newOrReplacedVertex = AddNode(node);

            if (!m_eventsAreFrozen)
            {
                NodeAdded?.Invoke(this, newOrReplacedVertex);
            }

            if (registerActionForUndo)
            {
                // Registered even while events are frozen; the freeze only silences NodeAdded.
                m_actionManager.Register(new AddDeviceAction(network, new[] { node }));
            }
        }

        private void OnNetworkNodeRemoved(INetwork network, INetworkNode node)
        {
            UpdateForNetworkNodeRemoved(network, node, true);
        }

        private void UpdateForNetworkNodeRemoved(INetwork network, INetworkNode node, bool registerActionForUndo)
        {
            // Matches by reference to the model object. If no vertex holds this node, the graph
            // and events are left alone, but the undo action is still registered when requested.
            var vertex = Graph.Vertices.FirstOrDefault(v => v.NodeModel == node);
            if (vertex != null)
            {
                // Removal raises VertexRemoved, which disposes this vertex through
                // OnVertexRemoved.
                Graph.RemoveVertex(vertex);

                if (!m_eventsAreFrozen)
                {
                    NodeRemoved?.Invoke(this, vertex);
                }
            }

            if (registerActionForUndo)
            {
                // Like the add case, this is registered regardless of the freeze, so any
                // NodeRemoved raised during a clear registers one DeleteDeviceAction per node.
                m_actionManager.Register(new DeleteDeviceAction(network, new[] { node }));
            }
        }

        private void OnNetworkNodeReplaced(INetwork network, INetworkNode old, INetworkNode @new)
        {
            // Removal runs first, then a fresh vertex is built by the factory matching the new
            // node's type. Both steps skip their own undo registration because a single
            // ReplaceDeviceAction below covers the pair.
            UpdateForNetworkNodeRemoved(network, old, false);
            UpdateForNetworkNodeAdded(network, @new, false);

            m_actionManager.Register(new ReplaceDeviceAction(network, old, @new));
        }

        /// <summary>
        /// Mirrors the replacement as a removal and an addition. Connection changes register no undo
        /// action here: the commands that edit connections register their own (SetPortConnectionAction,
        /// SetDorroZaConnectionAction, DeletePortConnectionAction).
        /// </summary>
        private void OnNetworkConnectionReplaced(INetwork network, IConnection old, IConnection @new)
        {
            OnNetworkConnectionRemoved(network, old);
            OnNetworkConnectionAdded(network, @new);
        }

        private void OnNetworkConnectionAdded(INetwork network, IConnection connection)
        {
            // AddConnection needs both endpoint vertices to be in the graph already.
            var edge = AddConnection(connection);

            if (!m_eventsAreFrozen)
            {
                ConnectionAdded?.Invoke(this, edge);
            }
        }

        private void OnNetworkConnectionRemoved(INetwork network, IConnection connection)
        {
            // Matched by reference to the connection model; a connection with no edge changes
            // nothing and raises nothing.
            var edge = Graph.Edges.FirstOrDefault(e => e.Model == connection);
            if (edge != null)
            {
                Graph.RemoveEdge(edge);

                if (!m_eventsAreFrozen)
                {
                    ConnectionRemoved?.Invoke(this, edge);
                }
            }
        }

        /// <summary>
        /// Must remove the same six handlers that HookNetworkChanges adds, so an old project's
        /// network stops updating this graph.
        /// </summary>
        private void UnhookNetworkChanges(IProject project)
        {
            if (project == null)
            {
                return;
            }

            project.PhysicalNetwork.NodeAdded -= OnNetworkNodeAdded;
            project.PhysicalNetwork.NodeReplaced -= OnNetworkNodeReplaced;
            project.PhysicalNetwork.NodeRemoved -= OnNetworkNodeRemoved;

            project.PhysicalNetwork.ConnectionAdded -= OnNetworkConnectionAdded;
            project.PhysicalNetwork.ConnectionReplaced -= OnNetworkConnectionReplaced;
            project.PhysicalNetwork.ConnectionRemoved -= OnNetworkConnectionRemoved;
        }

        /// <summary>
        /// Uses case-sensitive ordinal comparison. For example, "Circular" selects Circular, but
        /// "circular" or any unlisted name leaves the current algorithm unchanged.
        /// </summary>
        private void SetLayoutAlgorithm(string layoutType)
        {
            if (layoutType.Equals("BoundedFR"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.BoundedFR;
            }
            else
           if (layoutType.Equals("Circular"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.Circular;
            }
            else
           if (layoutType.Equals("CompoundFDP"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.CompoundFDP;
            }
            else
           if (layoutType.Equals("EfficientSugiyama"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.EfficientSugiyama;
            }
            else
            if (layoutType.Equals("FR"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.FR;
            }
            else
            if (layoutType.Equals("ISOM"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.ISOM;
            }
            else
            if (layoutType.Equals("KK"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.KK;
            }
            else
            if (layoutType.Equals("LinLog"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.LinLog;
            }
            else
            if (layoutType.Equals("Tree"))
            {
                this.TheCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.Tree;
            }
        }

        /// <summary>
        /// Re-reads the layout name from m_appSettings on every settings change, ignoring the
        /// message contents.
        /// </summary>
        private void OnSettingsChanged(SettingsChangedMsg action)
        {
            SetLayoutAlgorithm(this.m_appSettings.LayoutAlgorithmType);                        
        }


        public event Action<INetworkNodeViewModel> PanToNodeEvent;
        private void OnPanToNode(PanToNodeRequestMsg obj)
        {
            // Copied to a local so the null check and the call see the same delegate; the vertex
            // lookup is skipped when nobody listens.
            var action = PanToNodeEvent;
            if (action != null)
            {
                // No pan happens if the requested node has no vertex in the graph.
                var node = this.Graph.Vertices.FirstOrDefault(n => n.NodeModel == obj.Node);
                if (node != null)
                action(node);
            }

        }

        public event Action<IEnumerable<INetworkNodeViewModel>> PanToFilteredNodes;
        private void OnPanToFilteredNodes(PanToFilteredNodesRequestMsg msg)
        {
            // Passes a deferred LINQ query, so the filter state is read when the listener
            // enumerates it, not when the message arrives.
            PanToFilteredNodes?.Invoke(Graph.Vertices.Where(vm => !vm.IsFilterDimmed && !vm.IsFilterHidden));
        }
        private INetworkNodeViewModel FindNode(INetworkNode node)
        {
            // Reference match on the model; returns null when the node has no vertex.
            return Graph.Vertices.FirstOrDefault(n => n.NodeModel == node);
        }

        /// <summary>
        /// Picks the view-model factory by the node's runtime type. The order of the checks decides
        /// which factory wins for a node implementing several of these interfaces; any other type
        /// throws ArgumentException before the graph is touched.
        /// </summary>
        private INetworkNodeViewModel AddNode(INetworkNode node)
        {
            INetworkNodeViewModel newVertex;
            if (node is IUnknownDeviceNode)
            {
                newVertex = m_unknownDeviceNodeViewModelFactory.Create(this, (IUnknownDeviceNode)node);
            }
            else if (node is IOemDeviceNode)
            {
                newVertex = m_oemDeviceNodeViewModelFactory.Create(this, (IOemDeviceNode)node);
            }
            else if (node is IVendorDeviceNode)
            {
                newVertex = m_vendorDeviceNodeViewModelFactory.Create(this, (IVendorDeviceNode)node);
            }
            else if (node is IDorroZaNode)
            {
                newVertex = m_dorroZaNodeViewModelFactory.Create(this, (IDorroZaNode)node);
            }
            else
            {
                throw new ArgumentException("Unknown node type", "node");
            }

            Graph.AddVertex(newVertex);

            return newVertex;
        }

        /// <summary>
        /// A missing endpoint reaches the factory as null, and a vertex of another view-model type
        /// makes the cast throw InvalidCastException. Any other connection type throws
        /// ArgumentException, and nothing is added.
        /// </summary>
        private IConnectionViewModel AddConnection(IConnection connection)
        {
            IConnectionViewModel newEdge;
            if (connection is IDorroZaConnection)
            {
                var dorroZaNodeViewModel = (IDorroZaNodeViewModel)FindNode(((IDorroZaConnection)connection).Source);
                var deviceNodeViewModel = (IDeviceNodeViewModel)FindNode(((IDorroZaConnection)connection).Target);

                newEdge = m_dorroZaConnectionViewModelFactory.Create((IDorroZaConnection)connection, dorroZaNodeViewModel, deviceNodeViewModel);
            }
            else if (connection is IAggregatePortConnection)
            {
                var source = (IDeviceNodeViewModel)FindNode(((IAggregatePortConnection)connection).Source);
                var target = (IDeviceNodeViewModel)FindNode(((IAggregatePortConnection)connection).Target);

                newEdge = m_aggregatePortConnectionViewModelFactory.Create((IAggregatePortConnection)connection, source, target);
            }
            else
            {
                throw new ArgumentException("Unknown connection type", "connection");
            }

            Graph.AddEdge(newEdge);

            return newEdge;
        }


        private void RemoveVertexIf(Func<INetworkNodeViewModel, bool> predicate)
        {
            // Each matched vertex that is a known-device view model unsubscribes from the alarm
            // service before the graph removes it; disposal then follows through VertexRemoved.
            this.Graph.RemoveVertexIf(model =>
            {
                bool result = predicate(model);
                if (result)
                {
                    (model as IKnownDeviceNodeViewModel)?.UnsubscribeFromAlarmService();
                }
                return result;
            });
        }

        public IGraph Graph
        {
            get { return m_graph; }
        }

        /// <summary>
        /// Set once in the constructor; SetLayoutAlgorithm later changes only its
        /// DefaultLayoutAlgorithm.
        /// </summary>
        public ILogicCore TheCore { get; private set; }

        /// <summary>
        /// ConnectionAdded, ConnectionRemoved, NodeAdded and NodeRemoved are raised only while
        /// m_eventsAreFrozen is false.
        /// </summary>
        public event Action<IViewModel, IConnectionViewModel> ConnectionAdded;

        public event Action<IViewModel, IConnectionViewModel> ConnectionRemoved;

        public event Action<IViewModel, INetworkNodeViewModel> NodeAdded;

        public event Action<IViewModel, INetworkNodeViewModel> NodeRemoved;

        // ICommand AutoLayout
        public ICommand AutoLayout =>
            new RelayCommand(DoAutoLayout, CanAutoLayout);

        void DoAutoLayout() => AutoLayoutRequested?.Invoke();
        /// <summary>
        /// Enabled only when no network-wide task is running and the open project has at least one
        /// node.
        /// </summary>
        bool CanAutoLayout() => 
            m_networkWideTaskRunner.IsIdle &&
            m_project != null &&
            m_project.PhysicalNetwork.NodeCount > 0;
        // end ICommand AutoLayout

        // ICommand Undo
        public ICommand Undo =>
            new RelayCommand(DoUndo, () => m_actionManager.CanUndo);

        void DoUndo()
        {
            try
            {
                // Failures are shown in an error box instead of propagating out of the command.
                m_actionManager.Undo();
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        // end ICommand Undo

        // ICommand Redo
        public ICommand Redo =>
            new RelayCommand(DoRedo, () => m_actionManager.CanRedo);

        void DoRedo()
        {
            try
            {
                // Same error handling as DoUndo.
                m_actionManager.Redo();
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        // end ICommand Redo

        // ICommand ClearTopology
        public ICommand ClearTopology =>
            new RelayCommand(DoClearTopology, CanClearTopology);

        void DoClearTopology()
        {
            // The dialog defaults to No, and any answer other than Yes leaves the topology
            // untouched. The clear runs frozen, so listeners see one GraphWasReset rather than an
            // event per node and connection, even if Clear throws.
            if (MessageBoxResult.Yes !=
                m_dialogService.MessageBox("Do you really want to clear the topology? " +
                                           "(Configuration backup files and project settings will be kept.)", "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
                return;

            m_eventsAreFrozen = true;
            try
            {
                m_project.PhysicalNetwork.Clear();
            }
            finally
            {
                m_eventsAreFrozen = false;
                GraphWasReset?.Invoke();
            }
        }

        bool CanClearTopology()
        {
            // Same condition as CanAutoLayout.
            return
                m_networkWideTaskRunner.IsIdle &&
                m_project != null &&
                m_project.PhysicalNetwork.NodeCount > 0;
        }
        // end ICommand ClearTopology

        // ICommand AddDevice
        public ICommand AddDevice => m_addDeviceCommand ??
                                     (m_addDeviceCommand = new RelayCommand<INetworkNode>(DoAddDevice, CanAddDevice));

        void DoAddDevice(INetworkNode device)
        {
            // Vertex creation and undo registration come from the network events handled above,
            // not from this method.
            m_project.PhysicalNetwork.AddOrUpdateNode(device, true);
            m_messenger.Send(new NewDevicesFoundMessage());
        }

        /// <summary>
        /// Depends only on the task runner being idle; the device argument is not inspected.
        /// </summary>
        bool CanAddDevice(INetworkNode device) => m_networkWideTaskRunner.IsIdle;
        // end ICommand AddDevice

        private void OnVertexRemoved(INetworkNodeViewModel vertex)
        {
            // Every vertex leaving the graph is disposed here, whether it is removed one by one or
            // through RemoveVertexIf.
            vertex.Dispose();
        }
    }
}
