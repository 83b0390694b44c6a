/*
 * Supplies the constructors that build the objects attached to each logical node.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Models.LogicalNetwork
{
    public interface IAttachedObjectConstructorsFactory
    {
        IEnumerable<Func<INode, object>> Create();
    }
}
