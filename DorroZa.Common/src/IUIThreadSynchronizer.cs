/*
 * Runs delegates on the UI thread, either waiting for them or queuing them, optionally at high
 * priority. It also exposes a TaskScheduler for that thread.
 */
using System;
using System.Threading.Tasks;

namespace DorroZa.Common
{
	public interface IUIThreadSynchronizer
	{
		T Call<T>(Func<T> expr, bool highPriority = false);
		void Call(Action expr, bool highPriority = false);
		void CallAsync(Action expr, bool highPriority = false);
		void RunFramesUntil(Func<bool> predicate);
		TaskScheduler UITaskScheduler { get; }
	}
}
