/*
 * Holds an incoming port speed limit: which packets it matches, plus a speed and its unit.
 */
namespace DorroZa.Simulator.Models
{
    public class IngressLimit
    {
        public IngressPacketMatch PacketMatch { get; set; }
        public PortSpeedLimitUnit Unit { get; set; }
        public uint Speed { get; set; }
    }
}
