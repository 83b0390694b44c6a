/*
 * An integer X and Y pair, with no range checks.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
{
    public class Layout
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
