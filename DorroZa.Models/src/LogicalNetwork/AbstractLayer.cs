/*
 * Maintains one level of a logical network tree. That level is a set of nodes, each either a
 * device node wrapping one physical network node or a layer node wrapping a nested layer, plus the
 * logical connections between those nodes. Add derives logical connections from the physical
 * connections of the device models inside the added node, records each physical-to-logical mapping
 * in the shared cache and raises node and connection events; Remove undoes this. ReduceToLayer and
 * ExpandLayerToNodes group sibling nodes into a child layer and back, relying on Remove and Add to
 * rebuild connections at both levels. Every change marks the owning project dirty by walking
 * Parent links up to the root layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.LogicalNetwork
{
    public abstract class AbstractLayer : IAbstractLayer
    {
        protected readonly IConnectionFactory m_connectionFactory;
        protected readonly IDeviceNodeFactory m_deviceNodeFactory;
        protected readonly ILayerFactory m_layerFactory;
        protected readonly ILayerNodeFactory m_layerNodeFactory;
        /// <summary>
        /// Shared by every layer of one tree, since ReduceToLayer hands this same instance to each
        /// new child layer; it maps physical connections to the logical connection that carries
        /// them.
        /// </summary>
        protected readonly ICache m_cache;
        /// <summary>
        /// Holds direct children only; being a HashSet, adding a node already present makes Add
        /// return early without events.
        /// </summary>
        protected readonly ISet<INode> m_nodes = new HashSet<INode>();
        /// <summary>
        /// Holds connections between direct children of this layer; each may carry several physical
        /// connections.
        /// </summary>
        protected readonly ISet<IConnection> m_connections = new HashSet<IConnection>();

        //constructor
        protected AbstractLayer(IAbstractLayer parent, IEnumerable<INode> childNodes, IConnectionFactory connectionFactory, IDeviceNodeFactory deviceNodeFactory, ILayerFactory layerFactory, ILayerNodeFactory layerNodeFactory, ICache cache)
        {
            if (connectionFactory == null)
            {
                throw new ArgumentNullException("connectionFactory");
            }
            if (deviceNodeFactory == null)
            {
                throw new ArgumentNullException("deviceNodeFactory");
            }
            if (layerFactory == null)
            {
                throw new ArgumentNullException("layerFactory");
            }
            if (layerNodeFactory == null)
            {
                throw new ArgumentNullException("layerNodeFactory");
            }
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            m_connectionFactory = connectionFactory;
            m_deviceNodeFactory = deviceNodeFactory;
            m_layerFactory = layerFactory;
            m_layerNodeFactory = layerNodeFactory;
            m_cache = cache;

            // Parent must be set before the children are added, because Add calls MakeDirty, which
            // walks Parent up to the root layer to find the project.
            Parent = parent;

            foreach (INode child in childNodes)
            {
                Add(child);
            }
        }

        /// <summary>
        /// Searches depth first: the device nodes held directly in this layer, then each nested
        /// layer recursively, returning at the first match; an empty layer returns false.
        /// </summary>
        public bool Contains(INetworkNode networkNode)
        {
            //return true if the this layer contains the networknode directly
            if (m_nodes.OfType<IDeviceNode>().Any(n => n.Model == networkNode))
            {
                return true;
            }

            //iteratively return true if one of the decendant layers contains the networknode
            foreach (ILayerNode node in m_nodes.OfType<ILayerNode>())
            {
                if (node.Layer.Contains(networkNode))
                {
                    return true;
                }
            }
            return false;
        }

        private void MustBeDirectChild(INode node)
        {
            if (!m_nodes.Contains(node))
            {
                throw new ArgumentException("Node not a direct child of this layer");
            }
        }

        /// <summary>
        /// All over a node set with no layer nodes is true, so such a layer rejects every argument.
        /// </summary>
        private void MustBeDirectChild(ILayer layer)
        {
            if (m_nodes.OfType<ILayerNode>().All(n => n.Layer != layer))
            {
                throw new ArgumentException("Layer is not a direct child of this layer");
            }
        }

        //throws if one of the nodes is not a direct child of this layer
        private void MustBeDirectChildren(IEnumerable<INode> nodes)
        {
            foreach (INode node in nodes)
            {
                MustBeDirectChild(node);
            }
        }

        //Replaces the nodes by a single layer node
        public ILayer ReduceToLayer(IEnumerable<INode> nodes)
        {
            // Materialised once so the input is enumerated a single time and stays fixed while the
            // nodes are removed below.
            List<INode> nodeList = nodes.ToList();

            // Checking every node before removing any leaves this layer unchanged when one node is
            // not a direct child.
            MustBeDirectChildren(nodeList);

            //Remove from the list of nodes to start with.
            foreach (INode node in nodeList)
            {
                // Removing drops each node's connections in this layer and their cache entries;
                // they are rebuilt below at the right level.
                Remove(node);
            }

            //create the new layer to add based on the removed list
            ILayer childLayer = m_layerFactory.Create(this, nodeList, m_cache);

            // The new layer's constructor re-adds the nodes and rebuilds their mutual connections
            // inside it, and adding the layer node here reconnects it to the remaining siblings
            // through Layer.Contains. Example: with A–B and B–C here, reducing {A, B} leaves A–B
            // inside the child layer and L–C here, where L is the new layer node.
            Add(m_layerNodeFactory.Create(this, childLayer));

            return childLayer;
        }

        public IEnumerable<INode> ExpandLayerToNodes(ILayer layer)
        {
            // Throws ArgumentException when no layer node here wraps the given layer, so Single
            // below finds a node.
            MustBeDirectChild(layer);

            //Delete the associated node first
            ILayerNode layerNode = m_nodes.OfType<ILayerNode>().Single(n => n.Layer == layer);
            // Removing the layer node first drops its connections to siblings, so Add below can
            // recreate them per child node.
            Remove(layerNode);

            //Add the childs nodes as our childs
            foreach (INode node in layer.Nodes)
            {
                // Add sets each child's Parent to this layer and links it to its new siblings by
                // physical adjacency.
                Add(node);
            }

            // The returned sequence is the child layer's own node set, read after the loop.
            return layer.Nodes;
        }

        /// <summary>
        /// Adding a node already in the set does nothing and raises no events.
        /// </summary>
        protected void Add(INode node)
        {
            if (m_nodes.Add(node))
            {
                // For a layer node this also re-parents the wrapped layer, through
                // LayerNode.Parent.
                node.Parent = this;

                // Only connections created in this call are announced; reused ones just gain
                // another physical model.
                List<IConnection> newConnections = new List<IConnection>();

                //Get the physical nodes inside the node we are adding
                foreach (INetworkNode networkNode in node.GetDeviceModels())
                {
                    //get all the direct neighbouring physical nodes
                    foreach (Models.PhysicalNetwork.IConnection networkConnection in networkNode.Connections)
                    {
                        // Physical connections are treated as undirected here: the neighbour is
                        // whichever end is not the current model.
                        INetworkNode neighbouringPhysicalNode = networkConnection.Source == networkNode ? networkConnection.Target : networkConnection.Source;

                        //check if you are directly connected to a node in "this" layer,
                        INode neighbourNode = (INode)m_nodes.Where(n => n != node).OfType<IDeviceNode>().FirstOrDefault(n => n.Model == neighbouringPhysicalNode) ??
                                              m_nodes.Where(n => n != node).OfType<ILayerNode>().FirstOrDefault(n => n.Layer.Contains(neighbouringPhysicalNode));

                        // Null when the neighbour lies outside this layer's subtree or inside the
                        // node being added, because the query skips that node; such physical links
                        // are not represented at this level.
                        if (neighbourNode != null)
                        {
                            // Looked up in both directions, so a second physical link between the
                            // same two nodes reuses the logical connection. Example: two links
                            // between devices A and B give one logical connection with two models
                            // and a single ConnectionAdded event.
                            IConnection connection = m_connections.FirstOrDefault(c => (c.Source == node && c.Target == neighbourNode) || (c.Target == node && c.Source == neighbourNode));
                            if (connection == null)
                            {
                                //no connection found, create one (and remember it for later)
                                connection = m_connectionFactory.Create(node, neighbourNode);
                                m_connections.Add(connection);

                                newConnections.Add(connection);
                            }

                            //register the connection to the connection in this layer
                            connection.AddModel(networkConnection);
                            // Set overwrites an existing entry, so the cache keeps only the last
                            // logical connection registered for each physical connection.
                            m_cache.Set(networkConnection, connection);
                        }
                    }
                }
                // Events fire only after every connection is built, node event first, so handlers
                // see a complete layer.
                MakeDirty();

                RaiseNodeAdded(node);
                //Raise connection change events
                foreach (IConnection physicalConnection in newConnections)
                {
                    RaiseConnectionAdded(physicalConnection);
                }
            }
        }

        /// <summary>
        /// Removing a node that is not in the set does nothing.
        /// </summary>
        public void Remove(INode node)
        {
            if (m_nodes.Remove(node))
            {
                node.Parent = null;

                // Copied to an array because m_connections is modified inside the loop below.
                IConnection[] connections = m_connections.Where(c => c.Source == node || c.Target == node).ToArray();

                MakeDirty();
                foreach (IConnection connection in connections)
                {
                    // Takes First on every pass instead of iterating, since RemoveModel changes
                    // the list being read; each physical connection also loses its cache entry.
                    while (connection.Models.Any())
                    {
                        var networkConnection = connection.Models.First();
                        m_cache.Clear(networkConnection);
                        connection.RemoveModel(networkConnection);
                    }

                    m_connections.Remove(connection);

                    //Raise connection change events
                    RaiseConnectionRemoved(connection);
                }

                // NodeRemoved fires after every ConnectionRemoved, the reverse of Add's order.
                RaiseNodeRemoved(node);
            }
        }

        public IAbstractLayer Parent { get; set; }

        public IEnumerable<INode> Nodes
        {
            get { return m_nodes; }
        }

        public IEnumerable<IConnection> Connections
        {
            get { return m_connections; }
        }

        /// <summary>
        /// Requires the node to have a parent; leaving the old layer drops its connections there
        /// before Add rebuilds them here.
        /// </summary>
        public void Take(INode node)
        {
            node.Parent.Remove(node);
            Add(node);
        }

        /// <summary>
        /// Both ends must be direct children; a new connection without physical models is always
        /// created, so RootLayer looks for an existing one before calling this.
        /// </summary>
        public IConnection Connect(INode source, INode target)
        {
            MustBeDirectChild(source);
            MustBeDirectChild(target);

            IConnection connection = m_connectionFactory.Create(source, target);
            m_connections.Add(connection);
            RaiseConnectionAdded(connection);
            return connection;
        }

        public void Disconnect(IConnection connection)
        {
            // ConnectionRemoved is raised only when the connection was actually in this layer.
            if (m_connections.Remove(connection))
            {
                RaiseConnectionRemoved(connection);
            }
        }

        public event Action<IAbstractLayer, IConnection> ConnectionAdded;

        public event Action<IAbstractLayer, IConnection> ConnectionRemoved;

        public event Action<IAbstractLayer, INode> NodeAdded;

        public event Action<IAbstractLayer, INode> NodeRemoved;

        /// <summary>
        /// Each Raise method invokes its event only when a handler is subscribed.
        /// </summary>
        protected void RaiseNodeRemoved(INode node)
        {
            if (NodeRemoved != null)
            {
                NodeRemoved(this, node);
            }
        }

        protected void RaiseNodeAdded(INode node)
        {
            if (NodeAdded != null)
            {
                NodeAdded(this, node);
            }
        }

        protected void RaiseConnectionAdded(IConnection connection)
        {
            if (ConnectionAdded != null)
            {
                ConnectionAdded(this, connection);
            }
        }

        protected void RaiseConnectionRemoved(IConnection connection)
        {
            if (ConnectionRemoved != null)
            {
                ConnectionRemoved(this, connection);
            }
        }

        /// <summary>
        /// Follows Parent links from this layer until an IRootLayer is reached; the precondition is
        /// that every layer sits in a chain ending at a root layer.
        /// </summary>
        private IProject Project
        {
            get
            {
                IAbstractLayer abstractLayer = this;
                while (!(abstractLayer is IRootLayer))
                {
                    abstractLayer = abstractLayer.Parent;
                }

                //If a class has the rootlayer it knows physical model based on that
                return ((IRootLayer)abstractLayer).PhysicalNetworkModel.Project;
            }
        }

        private void MakeDirty()
        {
            Project.IsDirty = true;
        }

        public System.Windows.Rect? ViewPort { get; set; }
    }
}
