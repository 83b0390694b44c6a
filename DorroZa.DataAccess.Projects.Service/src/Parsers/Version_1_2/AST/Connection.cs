/*
 * Plain data holder that links two ports by their integer ids, with a flag for link state.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
{
    public class Connection
    {
        //- Details
        public int Port1Id { get; set; }
        public int Port2Id { get; set; }

        //- State
        public bool Up { get; set; }
    }
}
