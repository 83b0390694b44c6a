/*
 * Formats a port speed limit as CLI text from its unit and amount.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto.Eth
{
    public class PortSpeedLimit
    {
        public PortSpeedLimitUnit Unit { get; set; }
        public uint Speed { get; set; }

        public override string ToString()
        {
            switch (Unit)
            {
                case PortSpeedLimitUnit.FramesPerSecond:
                    return $"{Speed} fps";
                case PortSpeedLimitUnit.KiloFramesPerSecond:
                    return $"{Speed}k fps";
                case PortSpeedLimitUnit.MegaFramesPerSecond:
                    // Mega frames are written as kilo frames, so Speed 3 gives "3000k fps"; in an
                    // unchecked context the uint product wraps for Speed above 4294967.
                    return $"{Speed * 1000}k fps";
                case PortSpeedLimitUnit.KiloBitsPerSecond:
                    return $"{Speed}k";
                case PortSpeedLimitUnit.MegaBitsPerSecond:
                    return $"{Speed}M";
                case PortSpeedLimitUnit.GigaBitsPerSecond:
                default:
                    // GigaBitsPerSecond and any unlisted unit value both print as gigabits, so
                    // Speed 10 gives "10G".
                    return $"{Speed}G";
            }
        }
    }
}
