/*
 * Links two ports with a connection that has an up/down state and a physical layer derived from
 * both ends. Construction points both ports' PortConnection at this instance and subscribes to
 * both ports' PhysicalLayerChanged events, re-raising them as this object's own event so that
 * listeners can watch just the connection. Dispose detaches the ports, but only where a port still
 * refers to this connection, so a port already taken over by a newer connection keeps that link.
 */
using System;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class PortConnection : IPortConnection
    {
        #region Fields
        private bool m_up;
        private readonly IPort m_sourcePort;
        private readonly IPort m_targetPort;
        #endregion
        #region Public Constructors
        public PortConnection(bool up, IPort sourcePort, IPort targetPort)
        {
            if (sourcePort == null)
            {
                throw new ArgumentNullException(nameof(sourcePort));
            }

            if (targetPort == null)
            {
                throw new ArgumentNullException(nameof(targetPort));
            }

            m_sourcePort = sourcePort;
            m_targetPort = targetPort;
            // Setting the ports' PortConnection raises their PortConnectionChanged events. The
            // fields are assigned first, so the connection is already complete inside those
            // handlers.
            m_up = up;
            m_sourcePort.PortConnection = this;
            m_targetPort.PortConnection = this;
            m_sourcePort.PhysicalLayerChanged += OnPhysicalLayerChangedOnAnyPort;
            m_targetPort.PhysicalLayerChanged += OnPhysicalLayerChangedOnAnyPort;

        }
        #endregion
        #region Methods
        private void OnPhysicalLayerChangedOnAnyPort()
        {
            PhysicalLayerChanged?.Invoke();
        }

        public void Dispose()
        {
            if (ReferenceEquals(m_sourcePort.PortConnection, this))
            {
                m_sourcePort.PortConnection = null;
            }
            if (ReferenceEquals(m_targetPort.PortConnection, this))
            {
                m_targetPort.PortConnection = null;
            }
        }
        #endregion

        #region Properties

        public event Action UpChanged;

        public bool Up
        {
            get { return m_up; }
            set
            {
                // Equal values are ignored, so UpChanged fires only on a real transition.
                if (value != m_up)
                {
                    m_up = value;
                    UpChanged?.Invoke();
                }
            }
        }

        #endregion

        #region Properties

        public IPort SourcePort => m_sourcePort;

        public IPort TargetPort => m_targetPort;

        #endregion

        #region Events :
        public event Action PhysicalLayerChanged;
        #endregion
        #region Properties

        public PhysicalLayer PhysicalLayer
        {
            get
            {
                // When both ports were added by hand, the layer is Unknown. When only one was, the
                // other port's layer is used, as the last two returns below show.
                if (m_sourcePort.IsManuallyAdded && m_targetPort.IsManuallyAdded)
                {
                    return PhysicalLayer.Unknown;
                }
                if (!m_sourcePort.IsManuallyAdded && !m_targetPort.IsManuallyAdded)
                {
                    // When neither port was added by hand, Unknown on one side gives the other
                    // side's layer, and two different known layers give Unknown. For example,
                    // source Unknown and target X returns X, while source X and target Y returns
                    // Unknown.
                    if (m_sourcePort.PhysicalLayer == PhysicalLayer.Unknown)
                    {
                        return m_targetPort.PhysicalLayer;
                    }
                    if (m_targetPort.PhysicalLayer == PhysicalLayer.Unknown)
                    {
                        return m_sourcePort.PhysicalLayer;
                    }
                    if (m_sourcePort.PhysicalLayer != m_targetPort.PhysicalLayer)
                    {
                        return PhysicalLayer.Unknown;
                    }
                    return m_sourcePort.PhysicalLayer;
                }
                if (!m_sourcePort.IsManuallyAdded)
                {
                    return m_sourcePort.PhysicalLayer;
                }
                return m_targetPort.PhysicalLayer;
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Ports are compared by reference, so an equal but distinct port object counts as unknown
        /// and throws ArgumentException.
        /// </summary>
        public IPort OtherPort(IPort port)
        {
            if (ReferenceEquals(port, m_sourcePort))
            {
                return m_targetPort;
            }
            if (ReferenceEquals(port, m_targetPort))
            {
                return m_sourcePort;
            }
            throw new ArgumentException(@"Unknown port.", nameof(port));
        }
        #endregion

    }

    #endregion

}
