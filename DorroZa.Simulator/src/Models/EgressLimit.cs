/*
 * Holds an outgoing port speed limit as a speed and its unit.
 */
namespace DorroZa.Simulator.Models
{
    public class EgressLimit
    {
        public PortSpeedLimitUnit Unit { get; set; }
        public uint Speed { get; set; }
    }
}
