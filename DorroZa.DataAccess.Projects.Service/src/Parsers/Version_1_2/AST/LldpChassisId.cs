/*
 * Pairs an LLDP identifier kind with its text value, one class for chassis and one for port.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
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
