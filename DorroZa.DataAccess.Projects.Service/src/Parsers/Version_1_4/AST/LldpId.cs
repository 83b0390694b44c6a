/*
 * Two matching holders each pair an LLDP id type, taken from DorroZa.Common, with a raw string
 * value: one for a chassis and one for a port.
 */
using System;
using DorroZa.Common;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
{
    public class LldpChassisId
    {
        public LldpChassisIdType Type { get; set; }
        public string Value { get; set; }
    }

    public class LldpPortId
    {
        public LldpPortIdType Type { get; set; }
        public string Value { get; set; }
    }
}
