using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Shdsl
{
    /// <summary>
    /// SHDSL configuration and per-port status read together by a single status command.
    /// </summary>
    public class Status
    {
        /// <summary>
        /// The configurations for each of the SHDSL labeled ports.
        /// </summary>
        public DeviceConfiguration Configuration { get; set; }

        /// <summary>
        /// The statuses for each of the SHDSL labeled ports.
        /// </summary>
        public IDictionary<SingleTaldeVikPortName, PortStatus> PortStatuses { get; set; }
    }
}
