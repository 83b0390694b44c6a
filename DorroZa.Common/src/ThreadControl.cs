/*
 * Wraps thread sleeps, waits on handles and task delays behind IThreadControl so callers can swap
 * in another timing source. The cancellable overloads wake early when the token is cancelled and
 * then throw OperationCanceledException. Millisecond overloads convert to TimeSpan and delegate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Common
{
	public class ThreadControl : IThreadControl
	{
		public void Sleep(TimeSpan timeSpan)
		{
			Thread.Sleep(timeSpan);
		}

		public void Sleep(int milliSeconds)
		{
			Sleep(TimeSpan.FromMilliseconds(milliSeconds));
		}

		public void Sleep(TimeSpan timeSpan, CancellationToken cancellationToken)
		{
			// WaitOne returns early once the token is cancelled. Without cancellation it simply
			// sleeps the full span, and the next line throws only if cancellation was requested.
			cancellationToken.WaitHandle.WaitOne(timeSpan);
			cancellationToken.ThrowIfCancellationRequested();
		}

		public void Sleep(int milliSeconds, CancellationToken cancellationToken)
		{
			Sleep(TimeSpan.FromMilliseconds(milliSeconds), cancellationToken);
		}

		public int Wait(TimeSpan timeSpan, WaitHandle[] handles, CancellationToken cancellationToken)
		{
			// The token's handle goes last, so its index equals handles.Length. Example: with two
			// handles, a cancellation returns index 2 and throws. Otherwise the result is the
			// index of the signalled handle, or WaitHandle.WaitTimeout on timeout.
			var index = WaitHandle.WaitAny(handles.Concat(cancellationToken.WaitHandle).ToArray(), timeSpan);
			if (index == handles.Length)
				cancellationToken.ThrowIfCancellationRequested();

			return index;
		}

		public int Wait(int milliSeconds, WaitHandle[] handles, CancellationToken cancellationToken)
		{
			return Wait(TimeSpan.FromMilliseconds(milliSeconds), handles, cancellationToken);
		}

		public Task Delay(TimeSpan timeSpan)
		{
			return Task.Delay(timeSpan);
		}

		public Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken)
		{
			return Task.Delay(timeSpan, cancellationToken);
		}
	}
}
