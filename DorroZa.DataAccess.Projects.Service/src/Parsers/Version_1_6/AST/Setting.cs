/*
 * String name and value pair; Project holds these in a list, so names may repeat.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
