/*
 * Wraps blocking sleeps, waits on wait handles and asynchronous delays. Sleeps and waits take
 * either a TimeSpan or milliseconds, and delays take a TimeSpan. Sleeps and delays each have a
 * form that takes a CancellationToken, and every wait takes one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Common
{
	public interface IThreadControl
	{
		void Sleep(TimeSpan timeSpan);
		void Sleep(int milliSeconds);

		void Sleep(TimeSpan timeSpan, CancellationToken cancellationToken);
		void Sleep(int milliSeconds, CancellationToken cancellationToken);

		int Wait(TimeSpan timeSpan, WaitHandle[] handles, CancellationToken cancellationToken);
		int Wait(int milliSeconds, WaitHandle[] handles, CancellationToken cancellationToken);

		Task Delay(TimeSpan timeSpan);
		Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken);
	}
}
