using DorroZa.Common;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto
{
    public class Vlan
    {
        public uint Vid { get; set; }
        public string[] EnabledServices { get; set; }
        public VlanPort[] AssignedPorts { get; set; }
        public Aaa.MacFilter.List MacFilterList { get; set; }
        public Aaa.Ieee8021x.Settings Ieee8021xInstance { get; set; }
        public Port[] PortAccessExcludedPorts { get; set; }
        public CidrAddress[] InterfaceAddresses { get; set; }
    }

    /// <summary>
    /// A port assigned to a VLAN, and whether its frames there carry a tag.
    /// </summary>
    public class VlanPort
    {
        public Port Port { get; set; }
        public bool IsTagged { get; set; }
    }
}
