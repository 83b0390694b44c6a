/*
 * One name and value pair, both kept as raw strings.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
{
    public class Setting
    {
        /// <summary>
        /// Nothing here stops two settings from sharing a name.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
