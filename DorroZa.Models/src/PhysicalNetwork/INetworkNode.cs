/*
 * The base of every physical node. It belongs to a network, has a position and connections, and
 * carries an operation status string. PositionChanged passes only the new point, and
 * OperationStatusChanged passes nothing.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;
using System.Windows;
using Common = DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface INetworkNode : Common.IAttachedObjectBinder
    {
        INetwork Network { get; }

        Point Position { get; set; }
        event Action<Point> PositionChanged;

        IEnumerable<IConnection> Connections { get; }

        event Action OperationStatusChanged;
        string OperationStatus { get; set; }
    }
}
