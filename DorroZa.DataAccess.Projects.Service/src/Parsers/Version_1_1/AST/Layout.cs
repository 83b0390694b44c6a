/*
 * Stores X and Y as Int16, each limited to -32768 through 32767.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class Layout
    {
        public Int16 X { get; set; }
        public Int16 Y { get; set; }
    }
}
