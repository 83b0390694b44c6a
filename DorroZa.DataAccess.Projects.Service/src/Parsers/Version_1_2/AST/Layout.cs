/*
 * Integer X and Y position; no range or unit is enforced here.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
{
    public class Layout
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
