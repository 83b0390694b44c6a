using DorroZa.Common;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto
{
    /// <summary>
    /// A device port; VLAN, MAC filter and connection entries refer to these same instances.
    /// </summary>
    public class Port
    {
        public LldpPortId PortId { get; set; }
        public BasePortName Name { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsUp { get; set; }
    }

    /// <summary>
    /// One cable between two reported ports.
    /// </summary>
    public class Connection
    {
        public Port SourcePort { get; set; }
        public Port TargetPort { get; set; }
    }
}
