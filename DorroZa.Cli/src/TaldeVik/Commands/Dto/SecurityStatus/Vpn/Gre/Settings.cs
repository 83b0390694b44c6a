/*
 * One GRE tunnel instance, with its endpoints, outbound interface and enable flag.
 */
using System.Net;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Gre
{
    public class Settings
    {
        public int InstanceId { get; set; }
        public bool IsEnabled { get; set; }
        public IPAddress LocalAddress { get; set; }
        public IPAddress RemoteAddress { get; set; }
        /// <summary>
        /// Nullable, so an unset TTL can be told apart from a value of 0.
        /// </summary>
        public int? FixedTtl { get; set; }
        public string OutboundInterface { get; set; }
    }
}
