using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    //This class represents the base layer of a network
    public class RootLayer : AbstractLayer, IRootLayer
    {
        /// <summary>
        /// Base starts with no children; devices are added after PhysicalNetworkModel is set
        /// because Add reaches the project through it.
        /// </summary>
        public RootLayer(Models.PhysicalNetwork.INetwork network, IConnectionFactory connectionFactory, IDeviceNodeFactory deviceNodeFactory, ILayerFactory layerFactory, ILayerNodeFactory layerNodeFactory, ICache cache)
            : base(null, Enumerable.Empty<INode>(), connectionFactory, deviceNodeFactory, layerFactory, layerNodeFactory, cache)
        {
            if (network == null)
            {
                throw new ArgumentNullException("network");
            }
            PhysicalNetworkModel = network;

            //When creating the Rootlayer from a physical network we need to register the devices to IDeviceNodes
            //This is so that when the physical networks changes, we can also notice and update what is visible in the WL
            foreach (INetworkNode node in network.Nodes)
            {
                IDeviceNode deviceNode = deviceNodeFactory.Create(this, node);
                // Links to devices already added are bundled here; links to later devices are
                // picked up when those devices are added.
                Add(deviceNode);

                //Register the model to the device
                m_cache.Set(node, deviceNode);
            }   
            // Hooked last so events cannot arrive before the initial devices are registered.
            // Handlers are never unhooked.
            HookNetworkEvents();
        }

        public Models.PhysicalNetwork.INetwork PhysicalNetworkModel { get; }

        private void HookNetworkEvents()
        {
            PhysicalNetworkModel.NodeAdded += OnPhysicalNodeModelAdded;
            PhysicalNetworkModel.NodeReplaced += OnPhysicalNodeReplaced;
            PhysicalNetworkModel.NodeRemoved += OnPhysicalNodeModelRemoved;
            PhysicalNetworkModel.ConnectionAdded += OnPhysicalConnectionModelAdded;
            PhysicalNetworkModel.ConnectionRemoved += OnPhysicalConnectionModelRemoved;
            PhysicalNetworkModel.ConnectionReplaced += OnPhysicalConnectionModelReplaced;
        }

        private void OnPhysicalNodeModelAdded(Models.PhysicalNetwork.INetwork network, INetworkNode networkNode)
        {
            IDeviceNode deviceNode = m_deviceNodeFactory.Create(this, networkNode);
            Add(deviceNode);
            m_cache.Set(networkNode, deviceNode);
        }

        private void OnPhysicalNodeReplaced(Models.PhysicalNetwork.INetwork network, INetworkNode oldNetworkNode, INetworkNode newNetworkNode)
        {
            // The logical node, its position and connections stay; only its model and cache key
            // change.
            IDeviceNode oldDeviceNode = m_cache.Get(oldNetworkNode);
            oldDeviceNode.Model = newNetworkNode;
            m_cache.Clear(oldNetworkNode);
            m_cache.Set(newNetworkNode, oldDeviceNode);
        }

        //The physical network model is obligated to remove all the connections within itself. We only
        //need to make sure that all the logical nodes in this network is removed when the physical nodes
        //in the physical network is removed. The logical layer handles remove of connections internally
        private void OnPhysicalNodeModelRemoved(Models.PhysicalNetwork.INetwork network, INetworkNode networkNode)
        {
            //Find the model
            IDeviceNode deviceNode = m_cache.Get(networkNode);

            //Remove it from the tree
            ((INode)deviceNode).Parent.Remove(deviceNode);

            m_cache.Clear(networkNode);
        }

        /// <summary>
        /// Yields the ancestors from the nearest layer up to the root, so Reverse gives root first.
        /// </summary>
        private static IEnumerable<IAbstractLayer> GetParents(IDeviceNode deviceNode)
        {
            var parent = ((INode)deviceNode).Parent;
            while (parent != null)
            {
                yield return parent;
                parent = parent.Parent;
            }
        }

        private void OnPhysicalConnectionModelAdded(Models.PhysicalNetwork.INetwork network, Models.PhysicalNetwork.IConnection connectionModel)
        {
            INode source;
            INode target;

            IDeviceNode logicalSource = m_cache.Get(connectionModel.Source);
            IDeviceNode logicalTarget = m_cache.Get(connectionModel.Target);

            //Find the common layer for the two nodes
            IEnumerable<IAbstractLayer> sourceParents = GetParents(logicalSource).Reverse().Skip(1);
            IEnumerable<IAbstractLayer> targetParents = GetParents(logicalTarget).Reverse().Skip(1);
            IAbstractLayer directAncestor = this;

            //Lowest common direct layer for the connecting nodes
            using (IEnumerator<IAbstractLayer> sourceEnumerator = sourceParents.GetEnumerator())
            using (IEnumerator<IAbstractLayer> targetEnumerator = targetParents.GetEnumerator())
            {
                bool moreSource = sourceEnumerator.MoveNext();
                bool moreTarget = targetEnumerator.MoveNext();
                // Walks down from the root while both paths match; the last shared layer is where
                // the logical connection must live.
                while (moreSource && moreTarget)
                {
                    if (sourceEnumerator.Current != targetEnumerator.Current)
                    {
                        break;
                    }
                    directAncestor = sourceEnumerator.Current;
                    moreSource = sourceEnumerator.MoveNext();
                    moreTarget = targetEnumerator.MoveNext();
                }
                // Past the split each end is the layer node of its first non-shared layer, or the
                // device itself if it sits directly in the common layer.
                source = moreSource ? ((ILayer)sourceEnumerator.Current).LayerNode : logicalSource;
                target = moreTarget ? ((ILayer)targetEnumerator.Current).LayerNode : logicalTarget;
            }

            //Now find a connection, or create one if not found
            IConnection logicalConnection = directAncestor.Connections.FirstOrDefault(c => c.Source == source && c.Target == target || c.Target == source && c.Source == target) ??
                                            directAncestor.Connect(source, target);


            logicalConnection.AddModel(connectionModel);
            m_cache.Set(connectionModel, logicalConnection);
        }

        private void OnPhysicalConnectionModelRemoved(Models.PhysicalNetwork.INetwork network, Models.PhysicalNetwork.IConnection connectionModel)
        {
            IConnection connection = m_cache.Get(connectionModel);
            connection.RemoveModel(connectionModel);
            m_cache.Clear(connectionModel);

            // The logical connection stays while other physical links still back it.
            if (connection.Models.Any())
            {
                return;
            }

            // Source's parent is the layer holding the connection, since both ends sit directly in
            // it.
            connection.Source.Parent.Disconnect(connection);
        }

        private void OnPhysicalConnectionModelReplaced(Models.PhysicalNetwork.INetwork network, Models.PhysicalNetwork.IConnection oldConnectionModel, Models.PhysicalNetwork.IConnection newConnectionModel)
        {
            IConnection connection = m_cache.Get(oldConnectionModel);
            connection.ReplaceModel(oldConnectionModel, newConnectionModel);
            m_cache.Clear(oldConnectionModel);
            m_cache.Set(newConnectionModel, connection);
        }
    }
}
