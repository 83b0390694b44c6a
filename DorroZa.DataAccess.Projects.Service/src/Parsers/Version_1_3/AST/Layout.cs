/*
 * Plain integer X and Y pair; nothing here bounds or validates them.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
    public class Layout
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
