/*
 * Pairs an LLDP port id type with its value as text.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class LldpPortId
    {
        public LldpPortIdType Type { get; set; }
        public String Value { get; set; }
    }
}
