/*
 * Carries three maps from model objects to integer reference ids, for physical nodes, ports and
 * logical nodes, which are supplied together at construction.
 */
using System.Collections.Generic;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2
{
	public class FromModelContext
	{
		public FromModelContext(IDictionary<INetworkNode, int> physicalNodeReferenceIds, 
								IDictionary<IPort, int> portReferenceIds, 
								IDictionary<INode, int> logicalNodeReferenceIds)
		{
			// The dictionaries are stored by reference, so the context and its creator share the
			// same maps.
			PhysicalNodeReferenceIds = physicalNodeReferenceIds;
			PortReferenceIds = portReferenceIds;
			LogicalNodeReferenceIds = logicalNodeReferenceIds;
		}

		public IDictionary<INetworkNode, int> PhysicalNodeReferenceIds { get; }

		public IDictionary<IPort, int> PortReferenceIds { get; }
		
		public IDictionary<INode, int> LogicalNodeReferenceIds { get; }
	}
}
