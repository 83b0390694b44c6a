/*
 * A version 1.0 syntax node that links two ports by integer id and carries an up flag.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST
{
    public class Connection
    {
        public int Port1Id { get; set; }
        public int Port2Id { get; set; }
        public bool Up { get; set; }
    }
}
