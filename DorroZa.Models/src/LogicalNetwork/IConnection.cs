/*
 * A logical connection between two logical nodes that can stand for several physical connections
 * at once. Its set of models changes through add, remove and replace calls, each with a matching
 * event.
 */
using System;
using System.Collections.Generic;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;
using IModel = DorroZa.Models.PhysicalNetwork.IConnection;

namespace DorroZa.Models.LogicalNetwork
{
    public interface IConnection
    {
        IEnumerable<IModel> Models { get; }
        event Action<IConnection, IModel> ModelAdded;
        event Action<IConnection, IModel> ModelRemoved;
        event Action<IConnection, IModel, IModel> ModelReplaced;

        void AddModel(IModel model);
        void RemoveModel(IModel model);
        void ReplaceModel(IModel oldModel, [Escape] IModel physicalModel);

        INode Source { get; }
        INode Target { get; }
    }
}
