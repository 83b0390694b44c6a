/*
 * Formats a CPU speed limit as CLI text from its amount and unit.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.CPU
{
    public class CpuSpeedLimit
    {
        public CpuSpeedLimitUnit Unit { get; set; }
        public uint Speed { get; set; }

        public override string ToString()
        {
            switch (Unit)
            {
                case CpuSpeedLimitUnit.FramesPerSecond:
                    return $"{Speed} fps";
                case CpuSpeedLimitUnit.KiloFramesPerSecond:
                    return $"{Speed}k fps";
                case CpuSpeedLimitUnit.KiloBitsPerSecond:
                    return $"{Speed}k";
                case CpuSpeedLimitUnit.MegaBitsPerSecond:
                // MegaBitsPerSecond and any unlisted unit value both print as megabits, so Speed 5
                // gives "5M"; kilo frames give "5k fps".
                default:
                    return $"{Speed}M";
            }
        }
    }
}
