/*
 * STP status: the device's configuration plus its available ports.
 */
using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Stp
{
    public class Status
    {
        public Configuration Configuration { get; set; }
        public IList<Port> AvailablePorts { get; set; }
    }
}
