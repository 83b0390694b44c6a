/*
 * Plain record linking two ports by integer ID, with a boolean Up flag.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    public class Connection
    {
        public int Port1Id { get; set; }
        public int Port2Id { get; set; }
        public bool Up { get; set; }
    }
}
