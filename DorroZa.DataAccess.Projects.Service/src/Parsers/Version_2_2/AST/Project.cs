/*
 * Root object of a 2.2 project file, tying together the physical topology, the project settings
 * and any number of logical networks; the alias keeps the two Network types apart.
 */
using System;
using DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.LogicalNetwork;
using PhysicalNetworkAstV2_2 = DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST.PhysicalNetwork;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    [Serializable]
    public class Project
    {
        public PhysicalNetworkAstV2_2.Network PhysicalNetwork { get; set; }
        public ProjectSettings Settings { get; set; }
        public Network[] LogicalNetworks { get; set; }
    }
}
