/*
 * Mirrors an abstract layer model as lists of node and connection view models. The lists follow
 * the model's add and remove events, and each change is raised again as this class's own event
 * carrying the view model. The constructor builds node view models first, then a lookup from model
 * to view model so that each connection can resolve its endpoints. Later handlers find view models
 * by model reference. Dispose detaches the handlers and disposes the nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorroZa.Common;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class LayerViewModel : WeViewModelBase, ILayerViewModel
    {
        private readonly IConnectionViewModelFactory m_connectionViewModelFactory;
        private readonly INodeViewModelFactory m_nodeViewModelFactory;
        private readonly IList<INodeViewModel> m_nodes;
        private readonly IList<IConnectionViewModel> m_connections;

        public LayerViewModel(IAbstractLayer model, IConnectionViewModelFactory connectionViewModelFactory, INodeViewModelFactory nodeViewModelFactory)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (connectionViewModelFactory == null) throw new ArgumentNullException("connectionViewModelFactory");
            if (nodeViewModelFactory == null) throw new ArgumentNullException("nodeViewModelFactory");

            m_nodes = model.Nodes.Select(nodeViewModelFactory.Create).ToList();
            // Keyed by node model. This needs one view model per model, which holds because each
            // node was created once above.
            var nodeViewModels = Nodes.ToDictionary(n => n.Model, n => n);
            // The indexer throws KeyNotFoundException if a connection's source or target is not
            // among this layer's nodes.
            m_connections = model.Connections.Select(c => connectionViewModelFactory.Create(nodeViewModels[c.Source], nodeViewModels[c.Target], c)).ToList();

            Model = model;

            // From here on, model changes update the lists and raise the matching events of this
            // class.
            model.NodeAdded += OnNodeAdded;
            model.NodeRemoved += OnNodeRemoved;

            model.ConnectionAdded += OnConnectionAdded;
            model.ConnectionRemoved += OnConnectionRemoved;

            m_connectionViewModelFactory = connectionViewModelFactory;
            m_nodeViewModelFactory = nodeViewModelFactory;
        }

        public event Action<ILayerViewModel, INodeViewModel> NodeAdded;
        public event Action<ILayerViewModel, INodeViewModel> NodeRemoved;
        public event Action<ILayerViewModel, IConnectionViewModel> ConnectionAdded;
        public event Action<ILayerViewModel, IConnectionViewModel> ConnectionRemoved;

        public IEnumerable<IConnectionViewModel> Connections
        {
            get { return m_connections; }
        }

        public IEnumerable<INodeViewModel> Nodes
        {
            get { return m_nodes; }
        }

        public IAbstractLayer Model
        {
            get;
        }

        private void OnNodeAdded(IAbstractLayer layer, INode node)
        {
            var nodeViewModel = m_nodeViewModelFactory.Create(node);
            m_nodes.Add(nodeViewModel);
            NodeAdded?.Invoke(this, nodeViewModel);
        }

        private void OnNodeRemoved(IAbstractLayer layer, INode node)
        {
            // Single throws if no view model, or more than one, belongs to the removed node.
            var nodeViewModel = m_nodes.Single(n => n.Model == node);
            m_nodes.Remove(nodeViewModel);
            NodeRemoved?.Invoke(this, nodeViewModel);
        }

        private void OnConnectionAdded(IAbstractLayer layer, IConnection connection)
        {
            // Both endpoints must already have view models in this layer, so a node has to be
            // added before any connection to it.
            var sourceViewModel = m_nodes.Single(n => n.Model == connection.Source);
            var targetViewModel = m_nodes.Single(n => n.Model == connection.Target);
            var connectionViewModel = m_connectionViewModelFactory.Create(sourceViewModel, targetViewModel, connection);
            m_connections.Add(connectionViewModel);
            ConnectionAdded?.Invoke(this, connectionViewModel);
        }

        private void OnConnectionRemoved(IAbstractLayer layer, IConnection connection)
        {
            // Matched by model reference. Single throws unless exactly one view model wraps this
            // connection.
            var connectionViewModel = m_connections.Single(n => n.Model == connection);
            m_connections.Remove(connectionViewModel);
            ConnectionRemoved?.Invoke(this, connectionViewModel);
        }

        public Rect? ViewPort
        {
            get
            {
                return Model.ViewPort;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares set values, so an
                // unchanged viewport is neither written nor announced.
                if (Nullable.Equals(ViewPort, value))
                    return;

                // The value lives only on the model, and this view model keeps no copy.
                Model.ViewPort = value;
                RaisePropertyChanged(() => ViewPort);
            }
        }

        /// <summary>
        /// Disposes node view models, which drop their alarm subscriptions, and detaches the model
        /// event handlers.
        /// </summary>
        public void Dispose()
        {
            Model.NodeAdded -= OnNodeAdded;
            Model.NodeRemoved -= OnNodeRemoved;
            Model.ConnectionAdded -= OnConnectionAdded;
            Model.ConnectionRemoved -= OnConnectionRemoved;
            m_nodes.ForEach(n => n.Dispose());
        }
    }
}
