/*
 * Turns a TimeSpan into text such as "1 d, 2 h and 5 s", listing days, hours, minutes and seconds
 * in that order. Zero parts are dropped, and milliseconds are ignored.
 */
using System;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.Common
{
	public static class TimeSpanExtensions
	{
		public static string FormatHumanReadableTimeSpan(this TimeSpan timeSpan)
		{
			return Append(
				FormatDays(timeSpan.Days),
				FormatHours(timeSpan.Hours),
				FormatMinutes(timeSpan.Minutes),
				FormatSeconds(timeSpan.Seconds));
		}

		static string FormatHours(int hours)
		{
			if (hours == 0)
				return "";

			return string.Format("{0} h", hours);
		}

		static string FormatDays(int days)
		{
			if (days == 0)
				return "";

			return string.Format("{0} d", days);
		}

		static string FormatMinutes(int minutes)
		{
			if (minutes == 0)
				return "";

			return string.Format("{0} m", minutes);
		}

		static string FormatSeconds(int seconds)
		{
			if (seconds == 0)
				return "";

			return string.Format("{0} s", seconds);
		}

		static string Append(params string[] components)
		{
			// Empty parts are removed first. Example: "1 d", "", "", "5 s" gives "1 d and 5 s". A
			// span under one second gives "".
			var output = components.Where(c => c.Length > 0).ToArray();
			if (output.Length == 0)
				return "";
			if (output.Length == 1)
				return output[0];

			// All parts but the last are joined with ", ", and the last is added with " and ".
			// Four parts give "1 d, 2 h, 3 m and 4 s".
			return string.Format("{0} and {1}", string.Join(", ", output.Take(output.Length - 1)), output[output.Length - 1]);
		}
	}
}
