/*
 * Creates physical nodes for a given network, asking its attached-object constructors factory for
 * a fresh set of constructors for each node.
 */
using System;

namespace DorroZa.Models.PhysicalNetwork
{
    public class DorroZaNodeFactory : IDorroZaNodeFactory
    {
        private readonly IAttachedObjectConstructorsFactory m_attachedObjectConstructorsFactory;

        public DorroZaNodeFactory(IAttachedObjectConstructorsFactory attachedObjectConstructorsFactory)
        {
            if (attachedObjectConstructorsFactory == null)
            {
                throw new ArgumentNullException("attachedObjectConstructorsFactory");
            }
            m_attachedObjectConstructorsFactory = attachedObjectConstructorsFactory;
        }

        public IDorroZaNode Create(INetwork network)
        {
            return new DorroZaNode(network, m_attachedObjectConstructorsFactory.Create());
        }
    }
}
