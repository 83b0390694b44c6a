/*
 * Supplies the current local and UTC times through ITimeProvider so they can be substituted.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Common
{
	public class TimeProvider : ITimeProvider
	{
		public DateTime Now
		{
			get { return DateTime.Now; }
		}

		public DateTime UtcNow
		{
			get { return DateTime.UtcNow; }
		}
	}
}
