/*
 * Records a link between two port ids and whether it is up.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class Connection
    {
        public Int32 Port1Id { get; set; }
        public Int32 Port2Id { get; set; }
        public Boolean Up { get; set; }
    }
}
