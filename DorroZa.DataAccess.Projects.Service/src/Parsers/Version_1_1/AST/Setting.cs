/*
 * Holds one setting as a name and value string pair.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class Setting
    {
        public String Name { get; set; }
        public String Value { get; set; }
    }
}
