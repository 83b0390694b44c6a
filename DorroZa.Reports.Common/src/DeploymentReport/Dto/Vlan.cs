/*
 * Describes one VLAN on a device: its ID, its tagged and untagged ports, and its IP addresses.
 */
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Reports.Common.DeploymentReport.Dto
{
    public class Vlan
    {
        public bool IsIpAddressEnabled { get; set; }

        public string PrimaryAddress { get; set; }

        public string SecondaryAddress { get; set; }

        /// <summary>
        /// Joins each address's ToString with ", "; Addresses has no default, so it must be
        /// assigned before this is read.
        /// </summary>
        public string AddressesAsString => string.Join(", ", Addresses.Select(a => a.ToString()));

        public CidrAddress[] Addresses { get; set; }

        public int Vid { get; set; }

        public string TaggedPorts { get; set; }

        public string UntaggedPorts { get; set; }
    }
}
