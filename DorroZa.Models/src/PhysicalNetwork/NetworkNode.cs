/*
 * The base class for nodes placed in the network. It ties a node to its network, keeps a position
 * and an operation status, and raises an event when either one changes. Moving a node marks the
 * owning project dirty, while a new operation status only notifies listeners. Connections are not
 * stored on the node; they are looked up from the network each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    #region Classes

    public abstract class NetworkNode : AttachedObjectBinder<INetworkNode>, INetworkNode
    {
        #region Fields
        private readonly INetwork m_network;
        private string m_operationStatus;
        private Point m_position;
        #endregion
        #region Constructors
        protected NetworkNode(INetwork network, IEnumerable<Func<INetworkNode, object>> attachedObjectConstructors) :
            base(attachedObjectConstructors)
        {
            if (network == null)
            {
                throw new ArgumentNullException(nameof(network));
            }

            m_network = network;
        }
        #endregion
        #region Methods
        protected void MakeDirty()
        {
            Network.Project.IsDirty = true;
        }
        #endregion

        #region Properties

        public Point Position
        {
            get { return m_position; }
            // Every assignment marks the project dirty and raises PositionChanged, even when the
            // point has not changed.
            set
            {
                m_position = value;
                MakeDirty();
                PositionChanged?.Invoke(value);
            }
        }

        #endregion
        #region Events :
        public event Action<Point> PositionChanged;
        #endregion

        #region Properties

        public event Action OperationStatusChanged;

        public string OperationStatus
        {
            get { return m_operationStatus; }
            set
            {
                // Only a different value is stored and announced; setting the same status again
                // raises nothing.
                if (!Equals(m_operationStatus, value))
                {
                    m_operationStatus = value;
                    OperationStatusChanged?.Invoke();
                }
            }
        }

        public INetwork Network => m_network;

        public IEnumerable<IConnection> Connections => m_network.ConnectionsFor(this);

        #endregion

    }

    #endregion

}
