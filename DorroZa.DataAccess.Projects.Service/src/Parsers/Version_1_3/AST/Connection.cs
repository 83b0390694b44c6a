/*
 * Plain data record pairing two port ids with a boolean up flag.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
    public class Connection
    {
        public int Port1Id { get; set; }
        public int Port2Id { get; set; }
        public bool Up { get; set; }
    }
}
