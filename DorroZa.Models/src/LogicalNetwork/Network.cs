/*
 * Pairs a named logical network with the physical network it is built from. The root layer is
 * created at construction, so it mirrors the physical nodes and connections from the start.
 */
using System;

namespace DorroZa.Models.LogicalNetwork
{
    public class Network : INetwork
    {
        public Network(string name, Models.PhysicalNetwork.INetwork physicalNetwork, ILayerFactory layerFactory)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (physicalNetwork == null)
            {
                throw new ArgumentNullException("physicalNetwork");
            }
            if (layerFactory == null)
            {
                throw new ArgumentNullException("layerFactory");
            }

            Name = name;
            PhysicalNetwork = physicalNetwork;
            // Runs after the null checks, so the factory never receives a null physical network.
            RootLayer = layerFactory.Create(physicalNetwork);
        }

        public IRootLayer RootLayer { get; }

        public Models.PhysicalNetwork.INetwork PhysicalNetwork { get; }

        public string Name { get; }
    }
}
