/*
 * Combines link state keyed by port name with the full port configuration.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.Eth
{
    public class PortStatus
    {
        public bool IsLinkUp { get; set; }
    }

    public class Status
    {
        public Dictionary<SingleTaldeVikPortName, PortStatus> PortStatuses { get; set; }
        public Configuration Configuration { get; set; }
    }
}
