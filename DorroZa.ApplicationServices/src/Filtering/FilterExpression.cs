/*
 * Wraps a caller-supplied node predicate as an IFilterExpression, so any test on a node can act as
 * a filter. A null predicate is rejected at construction, so Includes always has a delegate to
 * call.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Filtering
{
    public class FilterExpression : IFilterExpression
    {
        readonly Func<INetworkNode, bool> m_predicate;

        public FilterExpression(Func<INetworkNode, bool> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            m_predicate = predicate;
        }

        public bool Includes(INetworkNode node)
        {
            return m_predicate(node);
        }
    }
}
