/*
 * Keeps a live list of filter choices for one grouping of network nodes. Each typed subclass
 * watches the open project's network and listens for project switches. Any node or connection
 * event reruns the subclass's Filter over all nodes and merges the result into the same
 * ObservableCollection, so bound views see item-level changes. The non-generic FilterBase lets
 * groups with different instance types share one collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using IConnection = DorroZa.Models.PhysicalNetwork.IConnection;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public abstract class FilterBase : Base
    {
        protected FilterBase() : base()
        {
        }
    }

    public abstract class FilterBase<TInstance> : FilterBase
    {
        private INetwork m_network;
        private ObservableCollection<TInstance> m_instances;

        protected FilterBase(IGlobalState globalState,
            INetwork network, IMessenger messenger)
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (network == null) throw new ArgumentNullException(nameof(network));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));

            m_instances = new ObservableCollection<TInstance>();
            // Project switches move this filter's subscriptions to the new project's network.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            m_network = network;
            if (m_network != null)
            {
                HookNetwork();
                UpdateFilterInstances();
            }
        }

        /// <summary>
        /// Maps the whole node set to one instance per distinct group. Results are matched to
        /// existing items through Base.Equals, so instances for the same group must compare equal.
        /// </summary>
        protected abstract IEnumerable<TInstance> Filter(IEnumerable<INetworkNode> nodes);

        public IList<TInstance> Instances => m_instances;

        private void HookNetwork()
        {
            m_network.NodeAdded += OnNetworkNodeAdded;
            m_network.NodeReplaced += OnNetworkNodeReplaced;
            m_network.NodeRemoved += OnNetworkNodeRemoved;

            m_network.ConnectionAdded += OnNetworkConnectionAdded;
            m_network.ConnectionReplaced += OnNetworkConnectionReplaced;
            m_network.ConnectionRemoved += OnNetworkConnectionRemoved;
        }

        private void UnhookNetwork()
        {
            m_network.NodeAdded -= OnNetworkNodeAdded;
            m_network.NodeReplaced -= OnNetworkNodeReplaced;
            m_network.NodeRemoved -= OnNetworkNodeRemoved;

            m_network.ConnectionAdded -= OnNetworkConnectionAdded;
            m_network.ConnectionReplaced -= OnNetworkConnectionReplaced;
            m_network.ConnectionRemoved -= OnNetworkConnectionRemoved;
        }

        /// <summary>
        /// The old network is unhooked before the field is reassigned, so its events stop driving
        /// recomputes. A null project leaves m_network null and the list empty.
        /// </summary>
        private void OnProjectChanged(IProject newProject)
        {
            if (m_network != null)
                UnhookNetwork();
            m_network = newProject?.PhysicalNetwork;
            if (m_network != null)
                HookNetwork();
            Instances.Clear();
            if (m_network != null) UpdateFilterInstances();
        }

        /// <summary>
        /// All six network handlers ignore their arguments and rebuild from the full node set.
        /// </summary>
        private void OnNetworkConnectionReplaced(INetwork arg1, IConnection arg2, IConnection arg3)
        {
            UpdateFilterInstances();
        }

        private void OnNetworkNodeReplaced(INetwork arg1, INetworkNode old, INetworkNode @new)
        {
            UpdateFilterInstances();
        }

        private void OnNetworkNodeAdded(INetwork arg1, INetworkNode arg2)
        {
            UpdateFilterInstances();
        }

        private void OnNetworkNodeRemoved(INetwork arg1, INetworkNode arg2)
        {
            UpdateFilterInstances();
        }

        private void OnNetworkConnectionAdded(INetwork arg1, IConnection arg2)
        {
            UpdateFilterInstances();
        }

        private void OnNetworkConnectionRemoved(INetwork arg1, IConnection arg2)
        {
            UpdateFilterInstances();
        }

        /// <summary>
        /// Runs in two passes: insert each computed instance that is not already present, then
        /// remove present items missing from the result. Items that are still equal keep their
        /// existing object. Non-comparable instances follow Filter's order only when filling an
        /// empty list; later ones are appended. Sorted example: with VLANs 1, 5 and 10 present, a
        /// new 7 has two smaller items, so it goes in at index 2.
        /// </summary>
        protected void UpdateFilterInstances()
        {
            // m_network must be non-null here. Every call in this class is guarded by that check,
            // or by handlers that are only attached to a non-null network.
            var filters = Filter(m_network.Nodes).ToList();

            foreach (var instance in filters)
            {
                // Changed in place, not replaced: a new list resets the tree, whose group node
                // then selects itself and clears the user's filter. IComparable instances go in
                // at their sorted place, others at the end.
                if (!Instances.Any(n => (instance as Base).Equals(n as Base)))
                    Instances.Insert(instance is IComparable
                        ? Instances.Count(n => ((IComparable) n).CompareTo(instance) < 0) : Instances.Count, instance);
            }

            // Iterates over a copy because Remove changes Instances during the loop.
            foreach (var instance in Instances.ToList())
            {
                if (!filters.Any(n => (instance as Base).Equals(n as Base)))
                    Instances.Remove(instance);
            }
        }

        /// <summary>
        /// A group has no identity of its own here and compares equal to any argument.
        /// </summary>
        public override bool Equals(Base obj)
        {
            return true;
        }
    }
}
