/*
 * An integer X and Y pair; Project keeps these keyed by integer.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    public class Layout
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
