/*
 * Adds a packet-match criterion to a port speed limit for ingress.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.Eth
{
    public class IngressPortSpeedLimit : PortSpeedLimit
    {
        public IngressPacketMatch PacketMatch { get; set; }
    }
}
