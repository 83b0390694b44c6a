namespace DorroZa.Simulator.Models
{
    public class Rstp
    {
        // Bridge priority is a number from 0, 4096, 8192 ... 61440
        // This value signifies number of 4096 values toward the maximum.
        // For example 8 means 8 * 4096 = 32.768 where 15 is max (61440)
        public int BridgePriority { get; set; } = 8;
    }
}
