/*
 * A node in a logical layer that knows its parent layer and its position, and reports changes of
 * position.
 */
using System;
using System.Windows;
using Common = DorroZa.Common;

namespace DorroZa.Models.LogicalNetwork
{
    public interface INode : Common.IAttachedObjectBinder
    {
        IAbstractLayer Parent { get; set; }
        Point Position { get; set; }

        event Action<INode, Point> PositionChanged;
    }
}
