/*
 * Represents one logical link between two nodes of a layer, carrying the list of physical
 * connections it stands for. Source and Target are fixed at construction and must not be null;
 * each change to the list raises the matching event after the list has changed.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.LogicalNetwork
{
    public class Connection : IConnection
    {
        //Can be multiple physical connections
        private readonly IList<Models.PhysicalNetwork.IConnection> m_physicalConnections = new List<Models.PhysicalNetwork.IConnection>();

        //constructor
        public Connection(INode sourceNode, INode targetNode)
        {
            if (sourceNode == null)
            {
                throw new ArgumentNullException("sourceNode");
            }
            if (targetNode == null)
            {
                throw new ArgumentNullException("targetNode");
            }

            Source = sourceNode;
            Target = targetNode;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so it reflects later adds and removes.
        /// </summary>
        public IEnumerable<Models.PhysicalNetwork.IConnection> Models
        {
            get { return m_physicalConnections; }
        }

        public event Action<IConnection, Models.PhysicalNetwork.IConnection> ModelAdded;

        public event Action<IConnection, Models.PhysicalNetwork.IConnection> ModelRemoved;

        public event Action<IConnection, Models.PhysicalNetwork.IConnection, Models.PhysicalNetwork.IConnection> ModelReplaced;

        public INode Source { get; }

        public INode Target { get; }

        public void AddModel(Models.PhysicalNetwork.IConnection model)
        {
            m_physicalConnections.Add(model);
            if (ModelAdded != null)
            {
                ModelAdded(this, model);
            }
        }

        /// <summary>
        /// ModelRemoved is raised even when the model was not in the list.
        /// </summary>
        public void RemoveModel(Models.PhysicalNetwork.IConnection model)
        {
            m_physicalConnections.Remove(model);
            if (ModelRemoved != null)
            {
                ModelRemoved(this, model);
            }
        }

        /// <summary>
        /// The replacement is appended at the end rather than placed in the old model's slot, and
        /// ModelReplaced is raised even if the old model was absent.
        /// </summary>
        public void ReplaceModel(Models.PhysicalNetwork.IConnection oldModel, Models.PhysicalNetwork.IConnection physicalModel)
        {
            m_physicalConnections.Remove(oldModel);
            m_physicalConnections.Add(physicalModel);
            if (ModelReplaced != null)
            {
                ModelReplaced(this, oldModel, physicalModel);
            }
        }
    }
}
