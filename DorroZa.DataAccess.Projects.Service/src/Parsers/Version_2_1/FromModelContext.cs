/*
 * Holds two lookup tables from model nodes and ports to integer reference ids. The constructor
 * stores the dictionaries it is given rather than copies, so any later changes the caller makes
 * show through these properties.
 */
using System.Collections.Generic;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1
{
    public class FromModelContext
    {
        public FromModelContext(
            IDictionary<INetworkNode, int> nodeReferenceIds,
            IDictionary<IPort, int> portReferenceIds)
        {
            NodeReferenceIds = nodeReferenceIds;
            PortReferenceIds = portReferenceIds;
        }

        public IDictionary<INetworkNode, int> NodeReferenceIds { get; }
        public IDictionary<IPort, int> PortReferenceIds { get; }
    }
}
