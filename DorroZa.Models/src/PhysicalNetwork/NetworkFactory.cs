/*
 * Builds Network instances for a project and hands each one the same four factories this object
 * received at construction. The constructor rejects a null for any of the factories, so Create
 * cannot pass a null collaborator on to Network. Each Create call makes a new Network, and the
 * factories are shared by every network this object builds.
 */
using System;

using QuikGraph;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class NetworkFactory : INetworkFactory
    {
        #region Fields
        private readonly IPortConnectionFactory m_portConnectionFactory;
        private readonly IAggregatePortConnectionFactory m_aggregatePortConnectionFactory;
        private readonly IGraphFactory m_graphFactory;
        private readonly IDorroZaConnectionFactory m_dorroZaConnectionFactory;
        #endregion
        #region Public Constructors
        /// <summary>
        /// Each factory is required. A null argument throws ArgumentNullException naming that
        /// parameter, before any field is set.
        /// </summary>
        public NetworkFactory(IPortConnectionFactory portConnectionFactory, IAggregatePortConnectionFactory aggregatePortConnectionFactory, IGraphFactory graphFactory, IDorroZaConnectionFactory dorroZaConnectionFactory)
        {
            if (portConnectionFactory == null)
            {
                throw new ArgumentNullException(nameof(portConnectionFactory));
            }

            if (aggregatePortConnectionFactory == null)
            {
                throw new ArgumentNullException(nameof(aggregatePortConnectionFactory));
            }

            if (graphFactory == null)
            {
                throw new ArgumentNullException(nameof(graphFactory));
            }

            if (dorroZaConnectionFactory == null)
            {
                throw new ArgumentNullException(nameof(dorroZaConnectionFactory));
            }

            m_portConnectionFactory = portConnectionFactory;
            m_aggregatePortConnectionFactory = aggregatePortConnectionFactory;
            m_graphFactory = graphFactory;
            m_dorroZaConnectionFactory = dorroZaConnectionFactory;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new network for the given project. The project is passed on as is and is not
        /// checked here.
        /// </summary>
        public INetwork Create(IProject project)
        {
            return new Network(
                project,
                m_portConnectionFactory,
                m_aggregatePortConnectionFactory,
                m_graphFactory,
                m_dorroZaConnectionFactory);
        }

        #endregion

    }

    #endregion

}
