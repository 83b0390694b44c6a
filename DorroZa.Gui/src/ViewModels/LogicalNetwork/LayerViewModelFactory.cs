/*
 * Holds the two view model factories and passes them into each new LayerViewModel. Every layer
 * therefore builds its node and connection view models the same way.
 */
using System;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class LayerViewModelFactory : ILayerViewModelFactory
    {
        private readonly IConnectionViewModelFactory m_connectionViewModelFactory;
        private readonly INodeViewModelFactory m_nodeViewModelFactory;

        public LayerViewModelFactory(IConnectionViewModelFactory connectionViewModelFactory, INodeViewModelFactory nodeViewModelFactory)
        {
            // Null factories are rejected here rather than at the first Create.
            if (connectionViewModelFactory == null) throw new ArgumentNullException("connectionViewModelFactory");
            if (nodeViewModelFactory == null) throw new ArgumentNullException("nodeViewModelFactory");

            m_connectionViewModelFactory = connectionViewModelFactory;
            m_nodeViewModelFactory = nodeViewModelFactory;
        }

        public ILayerViewModel Create(IAbstractLayer model)
        {
            // Each call returns a new view model that subscribes to the model's events. Calling it
            // twice for one model gives two independent subscribers.
            return new LayerViewModel(model, m_connectionViewModelFactory, m_nodeViewModelFactory);
        }
    }
}
