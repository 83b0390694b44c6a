/*
 * Creates timers from a TimerCallback, optionally with state, a due time and a period.
 */
using System;
using System.Threading;

namespace DorroZa.Common
{
	public interface ITimerFactory
	{
		ITimer Create(TimerCallback callback);
		ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period);
	}
}
