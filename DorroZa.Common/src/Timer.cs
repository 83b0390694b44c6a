/*
 * Thin ITimer wrapper that passes each call to a System.Threading.Timer.
 */
using System;
using System.Threading;

namespace DorroZa.Common
{
	public class Timer : ITimer
	{
		readonly System.Threading.Timer m_timer;

		public Timer(TimerCallback callback)
		{
			// Created with only a callback, the timer does not fire until Change schedules it.
			m_timer = new System.Threading.Timer(callback);
		}

		public Timer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
		{
			m_timer = new System.Threading.Timer(callback, state, dueTime, period);
		}

		#region ITimer Members

		public void Dispose()
		{
			m_timer.Dispose();
		}

		public bool Change(TimeSpan dueTime, TimeSpan period)
		{
			return m_timer.Change(dueTime, period);
		}

		public void TurnOff()
		{
			// -1 means infinite for both the due time and the period, so the timer stops without
			// being disposed and can be restarted with Change.
			m_timer.Change(-1, -1);
		}

		#endregion
	}
}
