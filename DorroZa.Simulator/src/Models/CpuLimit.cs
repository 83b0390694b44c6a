using DorroZa.Services.TaldeVik.CPU;

namespace DorroZa.Simulator.Models
{
    public class CpuLimit
    {
        public CpuLimit()
        {
            // New limits start in automatic mode; unit and speed keep their defaults.
            Mode = CpuLimitMode.Auto;
        }

        public CpuLimitMode Mode { get; set; }
        public CpuSpeedLimitUnit Unit { get; set; }
        public uint Speed { get; set; }
    }
}
