/*
 * Mirrors the Selection tag of nodes in the open project into two sets, one for physical network
 * nodes and one for logical layer nodes, and raises a change event for a set when it actually
 * gains or loses a member. It subscribes to the project's network events and to each node's tag
 * holder, recursing through layer nodes, and re-subscribes when the global current project
 * changes. While a project switch is in progress the events are muted, and then each set's event
 * is raised once. Hooking a logical node that already carries the tag also tags its device models.
 */
using System;
using System.Collections.Generic;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public class SelectionService : ISelectionService
    {
        private readonly IUserInputService m_inputService;
        /// <summary>
        /// True only inside OnProjectChanged; while it is set, the Raise methods return without
        /// firing.
        /// </summary>
        private bool m_frozen;
        /// <summary>
        /// Hash sets make Add and Remove report whether membership really changed, and that result
        /// decides each raise below.
        /// </summary>
        private readonly ISet<INetworkNode> m_selectedNetworkNodes = new HashSet<INetworkNode>();
        private readonly ISet<INode> m_selectedLayeredNodes = new HashSet<INode>();
        private IProject m_project;

        public SelectionService(IUserInputService inputService, IGlobalState globalState)
        {
            if (inputService == null)
                throw new ArgumentNullException(nameof(inputService));
            if (globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            m_inputService = inputService;
            // Subscribed before the current project is hooked, so a project opened later goes
            // through OnProjectChanged.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_project = globalState.CurrentlyOpenProject;
            if (m_project != null)
                Hook(m_project);
        }

        private void OnProjectChanged(IProject project)
        {
            // Unhooking and hooking would otherwise fire an event per node; freezing collapses
            // them into the two raises at the end.
            m_frozen = true;
            try
            {
                if (m_project != null)
                    Unhook(m_project);
                // Cleared before Hook, so only the already tagged nodes of the new project remain;
                // the events below then report those sets.
                m_selectedNetworkNodes.Clear();
                m_selectedLayeredNodes.Clear();
                m_project = project;
                if (m_project != null)
                    Hook(m_project);
            }
            finally
            {
                m_frozen = false;
            }
            // Raised even when both sets are empty, so listeners learn of every project change.
            RaiseSelectedNetworkNodesChanged();
            RaiseSelectedLayeredNodesChanged();
        }

        private void Hook(IProject project)
        {
            project.PhysicalNetwork.NodeAdded += OnPhysicalNetworkNodeAdded;
            project.PhysicalNetwork.NodeReplaced += OnPhysicalNetworkNodeReplaced;
            project.PhysicalNetwork.NodeRemoved += OnPhysicalNetworkNodeRemoved;
            // Physical nodes are hooked before the logical networks, so tag handlers on hooked
            // device models are already attached when a selected logical node pushes the Selection
            // tag to them.
            project.PhysicalNetwork.Nodes.ForEach(Hook);

            project.LogicalNetworks.ForEach(Hook);
            project.LogicalNetworkCreated += OnLogicalNetworkCreated;
            project.LogicalNetworkDestroyed += OnLogicalNetworkDestroyed;
        }

        private void Unhook(IProject project)
        {
            m_project.PhysicalNetwork.NodeAdded -= OnPhysicalNetworkNodeAdded;
            m_project.PhysicalNetwork.NodeReplaced -= OnPhysicalNetworkNodeReplaced;
            m_project.PhysicalNetwork.NodeRemoved -= OnPhysicalNetworkNodeRemoved;
            project.PhysicalNetwork.Nodes.ForEach(Unhook);

            project.LogicalNetworkCreated -= OnLogicalNetworkCreated;
            project.LogicalNetworkDestroyed -= OnLogicalNetworkDestroyed;
            project.LogicalNetworks.ForEach(Unhook);
        }

        private void OnLogicalNetworkCreated(IProject project, Models.LogicalNetwork.INetwork logicalNetwork)
        {
            Hook(logicalNetwork.RootLayer);
        }

        private void OnLogicalNetworkDestroyed(IProject project, Models.LogicalNetwork.INetwork logicalNetwork)
        {
            Unhook(logicalNetwork.RootLayer);
        }

        private void Hook(Models.LogicalNetwork.INetwork logicalNetwork)
        {
            Hook(logicalNetwork.RootLayer);
        }

        private void Unhook(Models.LogicalNetwork.INetwork logicalNetwork)
        {
            Unhook(logicalNetwork.RootLayer);
        }

        private void Hook(IAbstractLayer layer)
        {
            layer.NodeAdded += OnLogicalNodeAdded;
            layer.NodeRemoved += OnLogicalNodeRemoved;
            layer.Nodes.ForEach(Hook);
        }

        private void Hook(INode node)
        {
            // A layer node owns a nested layer; hooking that layer recurses into its nodes, so the
            // whole tree below it is covered.
            if (node is ILayerNode node1)
                Hook(node1.Layer);

            node.GetAttachedObject<ITagHolder>().TagChanged += OnLogicalNodeTagChanged;
            // HasTag is checked after subscribing, so a tag already present when the node appears
            // is counted; a tag added later arrives through OnLogicalNodeTagChanged.
            if (node.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Selection) && m_selectedLayeredNodes.Add(node))
            {
                RaiseSelectedLayeredNodesChanged();
                // Only this hook path copies the tag to the node's device models;
                // OnLogicalNodeTagChanged updates the logical set alone.
                SelectCorrespondingNetworkNodes(node);
            }
        }

        private void Unhook(IAbstractLayer layer)
        {
            layer.NodeAdded -= OnLogicalNodeAdded;
            layer.NodeRemoved -= OnLogicalNodeRemoved;
            layer.Nodes.ForEach(Unhook);
        }

        private void Unhook(INode node)
        {
            if (node is ILayerNode node1)
                Unhook(node1.Layer);

            node.GetAttachedObject<ITagHolder>().TagChanged -= OnLogicalNodeTagChanged;
            // Removing a node that was selected also clears the tag on its device models, which
            // drops them from the physical set through their tag handler if they are hooked.
            if (m_selectedLayeredNodes.Remove(node))
            {
                RaiseSelectedLayeredNodesChanged();
                UnselectCorrespondingNetworkNodes(node);
            }
        }

        private void Hook(INetworkNode node)
        {
            node.GetAttachedObject<ITagHolder>().TagChanged += OnPhysicalNetworkNodeTagChanged;
            if (node.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Selection) && m_selectedNetworkNodes.Add(node))
                RaiseSelectedNetworkNodesChanged();
        }

        private void Unhook(INetworkNode node)
        {
            node.GetAttachedObject<ITagHolder>().TagChanged -= OnPhysicalNetworkNodeTagChanged;
            if (m_selectedNetworkNodes.Remove(node))
                RaiseSelectedNetworkNodesChanged();
        }

        private void OnLogicalNodeAdded(IAbstractLayer layer, INode node)
        {
            Hook(node);
        }

        private void OnLogicalNodeRemoved(IAbstractLayer layer, INode node)
        {
            Unhook(node);
        }

        private void SelectCorrespondingNetworkNodes(INode node)
        {
            node.GetDeviceModels().ForEach(networkNode => networkNode.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Selection));
        }

        private void UnselectCorrespondingNetworkNodes(INode node)
        {
            node.GetDeviceModels().ForEach(networkNode => networkNode.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.Selection));
        }

        private void OnPhysicalNetworkNodeAdded(Models.PhysicalNetwork.INetwork network, INetworkNode node)
        {
            Hook(node);
        }

        private void OnPhysicalNetworkNodeReplaced(Models.PhysicalNetwork.INetwork network, INetworkNode oldNode, INetworkNode newNode)
        {
            // The subscription moves from the old node to the new one. If the old node was
            // selected and the new one is untagged, Remove sets selected to true and one event
            // fires; if both change, still only one event fires.
            oldNode.GetAttachedObject<ITagHolder>().TagChanged -= OnPhysicalNetworkNodeTagChanged;
            newNode.GetAttachedObject<ITagHolder>().TagChanged += OnPhysicalNetworkNodeTagChanged;
            var selected = m_selectedNetworkNodes.Remove(oldNode);

            // Add runs only when the new node carries the tag.
            selected |= newNode.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Selection) && m_selectedNetworkNodes.Add(newNode);
            if (selected)
                RaiseSelectedNetworkNodesChanged();
        }

        private void OnPhysicalNetworkNodeRemoved(Models.PhysicalNetwork.INetwork network, INetworkNode node)
        {
            node.GetAttachedObject<ITagHolder>().TagChanged -= OnPhysicalNetworkNodeTagChanged;
            if (m_selectedNetworkNodes.Remove(node))
                RaiseSelectedNetworkNodesChanged();
        }

        private void OnPhysicalNetworkNodeTagChanged(ITagHolder tagHolder, ITag tag, bool added)
        {
            // Other tags on the same holder are ignored.
            if (tag != CommonTags.Selection)
                return;
            // tagHolder.Object is cast to INetworkNode, so a holder attached to another kind of
            // object throws InvalidCastException here.
            if (added ? m_selectedNetworkNodes.Add((INetworkNode) tagHolder.Object) : m_selectedNetworkNodes.Remove((INetworkNode) tagHolder.Object))
                RaiseSelectedNetworkNodesChanged();
        }

        private void OnLogicalNodeTagChanged(ITagHolder tagHolder, ITag tag, bool added)
        {
            if (tag != CommonTags.Selection)
                return;
            if (added ? m_selectedLayeredNodes.Add((INode) tagHolder.Object) : m_selectedLayeredNodes.Remove((INode) tagHolder.Object))
                RaiseSelectedLayeredNodesChanged();
        }

        /// <summary>
        /// Multi-select follows whether the Control modifier is currently held, read again on every
        /// access.
        /// </summary>
        public bool MultiSelectEnabled => m_inputService.ControlModifier;

        /// <summary>
        /// Exposes the live set, not a copy; it changes as tags change, and the events pass the
        /// same instance.
        /// </summary>
        public IEnumerable<INetworkNode> SelectedNetworkNodes => m_selectedNetworkNodes;

        public event Action<IEnumerable<INetworkNode>> SelectedNetworkNodesChanged;

        private void RaiseSelectedNetworkNodesChanged()
        {
            if (m_frozen)
                return;
            SelectedNetworkNodesChanged?.Invoke(m_selectedNetworkNodes);
        }

        public IEnumerable<INode> SelectedLayeredNodes => m_selectedLayeredNodes;

        public event Action<IEnumerable<INode>> SelectedLayeredNodesChanged;

        private void RaiseSelectedLayeredNodesChanged()
        {
            if (m_frozen)
                return;
            SelectedLayeredNodesChanged?.Invoke(m_selectedLayeredNodes);
        }
    }
}
