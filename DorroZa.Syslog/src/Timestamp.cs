/*
 * Holds the fields of a year-less syslog timestamp and formats them as text. Months holds the
 * lower-case names, which ToString capitalises.
 */
using System.Collections.Generic;

namespace DorroZa.Syslog
{
    /// <summary>
    /// RFC 3164 timestamp, e.g. "Oct 11 22:14:15"; the format carries no year.
    /// </summary>
    public class Timestamp
    {
        /// <summary>
        /// Lower-case month abbreviations, January first.
        /// </summary>
        public static readonly IList<string> Months = new[] { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

        /// <summary>
        /// No range checks here; a month outside 1–12 fails only later, when ToString indexes
        /// Months.
        /// </summary>
        public Timestamp (int mon, int day, int hour, int min, int sec)
        {
            Month = mon;
            Day = day;
            Hour = hour;
            Minute = min;
            Second = sec;
        }

        public int Month { get; }
        public int Day { get; }
        public int Hour { get; }
        public int Minute { get; }
        public int Second { get; }

        public override string ToString ()
        {
            var month = Months [Month - 1];
            // Day is right-aligned in two characters with a space, while the time fields are
            // zero-padded: month 10, day 5, 9:04:03 gives "Oct  5 09:04:03".
            return string.Format ("{0}{1} {2,2} {3:00}:{4:00}:{5:00}", char.ToUpper (month [0]), month.Substring (1), Day, Hour, Minute, Second);
        }
    }
}
