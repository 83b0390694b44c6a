/*
 * A disposable timer that can be rescheduled through Change or turned off.
 */
using System;

namespace DorroZa.Common
{
	public interface ITimer : IDisposable
	{
		bool Change(TimeSpan dueTime, TimeSpan period);
		void TurnOff();
	}
}
