/*
 * Abstract base for a physical-network link between two nodes; the constructor rejects a null at
 * either end, and the endpoints cannot change afterwards because their setters are private.
 */
using System;
using QuikGraph;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// Represents any direct connection in a physical network.
    /// </summary>
    public abstract class Connection : IConnection
    {
        protected Connection(INetworkNode source, INetworkNode target)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            Source = source;
            Target = target;
        }

        /// <summary>
        /// Subclasses such as AggregatePortConnection hide these with device-typed properties that
        /// cast the stored node.
        /// </summary>
        public INetworkNode Source { get; private set; }
        public INetworkNode Target { get; private set; }
    }
}
