/*
 * Pairs an LLDP chassis id type with its value as text.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class LldpChassisId
    {
        public LldpChassisIdType Type { get; set; }
        public String Value { get; set; }
    }
}
