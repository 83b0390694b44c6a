/*
 * Supplies the single attached-object constructor used for physical network nodes, which wraps the
 * node in a TagHolder.
 */
using System;
using System.Collections.Generic;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    public class AttachedObjectConstructorsFactoryForPhysicalNetworkNodes : IAttachedObjectConstructorsFactory
    {
        public IEnumerable<Func<INetworkNode, object>> Create()
        {
            // Each call of the returned function creates a new TagHolder.
            yield return node => new TagHolder(node);
        }
    }
}
