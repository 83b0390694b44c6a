/*
 * Continuation helpers for tasks. Finally runs an action once a task settles, whatever the
 * outcome. It then returns a new task that carries the original's result, cancellation or unpacked
 * fault, or instead the action's own exception if the action throws. WhenSuccessful, WhenCancelled
 * and WhenFaulted are built on Finally and run their action only for the matching status. WhenAll
 * waits on a snapshot of the given tasks inside a task started on the default factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Common;
using Helpers = DorroZa.Common.ExceptionExtensions;

namespace DorroZa.Common
{
	public static class TaskEx
	{
		public static Task WhenAll(IEnumerable<Task> tasks)
		{
			// The snapshot fixes which tasks are awaited, even if the source sequence is lazy or
			// changes later.
			var tasksCopy = tasks.ToArray();
			// The started task blocks a thread while it waits. If any task faults or is cancelled,
			// WaitAll throws an AggregateException, so the returned task faults.
			return Task.Factory.StartNew(() => Task.WaitAll(tasksCopy));
		}

		public static Task WhenAll(params Task[] tasks)
		{
			return WhenAll((IEnumerable<Task>) tasks);
		}

		public static Task Finally(this Task task, Action<Task> action)
		{
			var tcs = new TaskCompletionSource<object>();
			// ContinueWith without options runs after any outcome, so the action sees success,
			// cancellation and fault alike.
			task.ContinueWith(t =>
			{
				// If the action throws, the returned task faults with that exception.
				try { action(t); } catch (Exception ex) { tcs.SetException(ex); return; }
				// The action runs before the returned task completes, so anything waiting on that
				// task sees the action's side effects.
				if (t.Status == TaskStatus.RanToCompletion)
					tcs.SetResult(null);
				else if (t.Status == TaskStatus.Canceled)
					tcs.SetCanceled();
				else
					tcs.SetException(t.Exception.UnpackSingleAggregatedOrSelf());
			});
			return tcs.Task;
		}

		public static Task<T> Finally<T>(this Task<T> task, Action<Task<T>> action)
		{
			var tcs = new TaskCompletionSource<T>();
			task.ContinueWith(t =>
			{
				try { action(t); } catch (Exception ex) { tcs.SetException(ex); return; }
				if (t.Status == TaskStatus.RanToCompletion)
					tcs.SetResult(t.Result);
				else if (t.Status == TaskStatus.Canceled)
					tcs.SetCanceled();
				else
					tcs.SetException(t.Exception.UnpackSingleAggregatedOrSelf());
			});
			return tcs.Task;
		}

		public static Task WhenSuccessful(this Task task, Action action)
		{
			return task.Finally(t =>
			{
				// The returned task still mirrors the original, so a failure passes through
				// unchanged after the action is skipped.
				if (t.Status == TaskStatus.RanToCompletion)
					action();
			});
		}

		public static Task<T> WhenSuccessful<T>(this Task<T> task, Action<T> action)
		{
			return task.Finally(t =>
			{
				if (t.Status == TaskStatus.RanToCompletion)
					action(t.Result);
			});
		}

		public static Task WhenCancelled(this Task task, Action action)
		{
			return task.Finally(t =>
			{
				if (t.Status == TaskStatus.Canceled)
					action();
			});
		}

		public static Task<T> WhenCancelled<T>(this Task<T> task, Action action)
		{
			return task.Finally(t =>
			{
				// Unlike the successful variant, the action gets no value, since a cancelled task
				// has no result.
				if (t.Status == TaskStatus.Canceled)
					action();
			});
		}

		public static Task WhenFaulted(this Task task, Action<Exception> action)
		{
			return task.Finally(t =>
			{
				// The returned task still faults with the same exception after the action runs, so
				// the caller still sees the fault.
				if (t.Status == TaskStatus.Faulted)
					action(t.Exception.UnpackSingleAggregatedOrSelf());
			});
		}

		public static Task<T> WhenFaulted<T>(this Task<T> task, Action<Exception> action)
		{
			return task.Finally(t =>
			{
				if (t.Status == TaskStatus.Faulted)
					action(t.Exception.UnpackSingleAggregatedOrSelf());
			});
		}
	}
}
