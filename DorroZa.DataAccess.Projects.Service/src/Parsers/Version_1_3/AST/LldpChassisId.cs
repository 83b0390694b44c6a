/*
 * Pairs an LLDP chassis id type with its value kept as text.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
    public class LldpChassisId
    {
        public LldpChassisIdType Type { get; set; }
        public string Value { get; set; }
    }
}
