using System;
using System.Globalization;

namespace DorroZa.Common
{
    /// <summary>
    /// Helpers for display/input formatting.
    /// </summary>
    public static class Formatting
    {
        /// <summary>
        /// Kilo byte
        /// </summary>
        public const ulong KiloByte = 1024;

        /// <summary>
        /// Mega byte
        /// </summary>
        public const ulong MegaByte = KiloByte * 1024;

        /// <summary>
        /// Giga byte
        /// </summary>
        public const ulong GigaByte = MegaByte * 1024;

        /// <summary>
        /// TeraByte
        /// </summary>
        public const ulong TeraByte = GigaByte * 1024;

        /// <summary>
        /// Rrepresents number of bytes in human readble form.
        /// </summary>
        /// <param name="count">Byte count.</param>
        /// <returns>Human readable string.</returns>
        public static string ByteCountToHumanReadableForm(ulong count)
        {
            // Zero has no unit suffix, while 1 to 1023 get " B".
            if (count == 0)
            {
                return "0";
            }
            
            if (count < KiloByte)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} B", count);
            }

            if (count < MegaByte)
            {
                // The "#.#" format drops a trailing zero, so 1536 gives "1.5 KB" and 2048 gives "2
                // KB".
                return string.Format(CultureInfo.InvariantCulture, "{0:#.#} KB", count / 1024.0);
            }

            if (count < GigaByte)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:#.#} MB", count / 1048576.0);
            }

            if (count < TeraByte)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:#.#} GB", count / 1073741824.0);
            }

            // Values of 1 TB and above all use TB, with no larger unit.
            return string.Format(CultureInfo.InvariantCulture, "{0:#.#} TB", count / 1099511627776.0);
        }

        /// <summary>
        /// Represents interface bitrate in human readable form.
        /// </summary>
        /// <param name="speed">Speed in bits.</param>
        /// <returns>Human readable string.</returns>
        public static string BitrateToHumanReadableForm(ulong speed)
        {
            // Uses decimal steps of 1000, unlike byte counts. The division is integer, so
            // 1,500,000 shows as "1 Mbps". Current culture is used.
            if (speed < 1000)
            {
                return string.Format("{0} bps", speed);
            }

            if (speed < 1000000)
            {
                return string.Format("{0} Kbps", speed/1000);
            }

            if (speed < 1000000000)
            {
                return string.Format("{0} Mbps", speed/1000000);
            }

            return string.Format("{0} Gbps", speed/1000000000);
        }
    }
}
