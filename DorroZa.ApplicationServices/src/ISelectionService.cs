/*
 * Declares two separate selections, each with its own change event: physical network nodes and
 * logical layered nodes. It also says whether multi-select is enabled.
 */
using System;
using System.Collections.Generic;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public interface ISelectionService
    {
        IEnumerable<INetworkNode> SelectedNetworkNodes { get; }
        event System.Action<IEnumerable<INetworkNode>> SelectedNetworkNodesChanged;
        
        IEnumerable<INode> SelectedLayeredNodes { get; }
        event Action<IEnumerable<INode>> SelectedLayeredNodesChanged;

        bool MultiSelectEnabled { get; }
    }
}
