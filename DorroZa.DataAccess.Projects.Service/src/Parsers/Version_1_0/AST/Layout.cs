/*
 * A version 1.0 node that holds a position as 16-bit signed X and Y values.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST
{
    public class Layout
    {
        public short X { get; set; }

        public short Y { get; set; }
    }
}
