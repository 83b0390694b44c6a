/*
 * A version 1.0 node that holds one setting as a name and value pair of strings.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST
{
    public class Setting
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
