/*
 * Pairs an LLDP port id type with its value held as a string.
 */
using System;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
    public class LldpPortId
    {
        public LldpPortIdType Type { get; set; }
        public string Value { get; set; }
    }
}
