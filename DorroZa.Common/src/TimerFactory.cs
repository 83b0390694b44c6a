/*
 * Creates Timer instances behind ITimerFactory, each overload passing its arguments to the
 * matching constructor.
 */
using System;
using System.Threading;

namespace DorroZa.Common
{
	public class TimerFactory : ITimerFactory
	{
		public ITimer Create(TimerCallback callback)
		{
			return new Timer(callback);
		}

		public ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
		{
			return new Timer(callback, state, dueTime, period);
		}
	}
}
