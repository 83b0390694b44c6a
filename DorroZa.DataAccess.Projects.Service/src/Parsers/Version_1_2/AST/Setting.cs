/*
 * Name and value pair, both strings, with no uniqueness check on Name.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
