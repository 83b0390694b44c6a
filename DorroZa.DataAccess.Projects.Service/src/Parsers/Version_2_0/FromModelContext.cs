/*
 * Carries two lookups through a conversion from the model: one from network nodes to integer
 * reference ids, one from ports to integer reference ids. The constructor keeps the caller's
 * dictionaries as given, with no copy and no null check.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_0
{
    public class FromModelContext
    {
        public FromModelContext(IDictionary<INetworkNode, Int32> nodeReferenceIds, IDictionary<IPort, Int32> portReferenceIds)
        {
            NodeReferenceIds = nodeReferenceIds;
            PortReferenceIds = portReferenceIds;
        }

        public IDictionary<INetworkNode, Int32> NodeReferenceIds { get; }
        public IDictionary<IPort, Int32> PortReferenceIds { get; }
    }
}
