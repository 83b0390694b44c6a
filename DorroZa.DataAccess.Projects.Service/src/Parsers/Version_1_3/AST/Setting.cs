/*
 * One name and value pair, both kept as plain strings.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
