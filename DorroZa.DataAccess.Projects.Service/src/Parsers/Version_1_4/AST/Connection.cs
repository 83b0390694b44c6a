/*
 * Plain data holder for one link between two port ids, with a flag named Up.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
{
    public class Connection
    {
        public int Port1Id { get; set; }
        public int Port2Id { get; set; }
        public bool Up { get; set; }
    }
}
