/*
 * Drops the seconds and anything finer from a DateTime, keeping its date, hour, minute and Kind.
 */
using System;

namespace DorroZa.Common
{
    public static class DateTimeExtensions
    {
        public static DateTime TrimSeconds(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, dt.Kind);
        }
        
    }
}
