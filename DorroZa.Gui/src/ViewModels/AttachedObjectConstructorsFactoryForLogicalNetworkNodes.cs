/*
 * Supplies the single attached-object constructor used for logical network nodes, which wraps the
 * node in a TagHolder.
 */
using System;
using System.Collections.Generic;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    public class AttachedObjectConstructorsFactoryForLogicalNetworkNodes : IAttachedObjectConstructorsFactory
    {
        public IEnumerable<Func<INode, object>> Create()
        {
            // Each call of the returned function creates a new TagHolder.
            yield return node => new TagHolder(node);
        }
    }
}
