/*
 * Runs commands on behalf of a context object and lets callers watch them. Commands go through
 * RunCommand, and its generic overload returns the command's result. Progress, idle, start,
 * completion and cancellation callbacks are registered per context, and each has a matching
 * Unregister call. The three events report the context together with the command. CancelAll and
 * IsAnyCommandRunning take no context, while IsIdle asks about one context.
 */
using System;
using System.Threading.Tasks;

namespace DorroZa.Common
{
	public interface ICommandRunnerService
	{
		Task RunCommand(object context, ICommand command);
		Task<T> RunCommand<T>(object context, ICommand<T> command);
		Task CancelAll();
		bool IsAnyCommandRunning { get; }
		bool IsIdle(object context);
		void RegisterCommandProgressEvent(object context, Action<int, string> callback);
		void UnregisterCommandProgressEvent(object context, Action<int, string> callback);
		void RegisterIdleChangedEvent(object context, Action<bool> callback);
		void UnregisterIdleChangedEvent(object context, Action<bool> callback);
		void RegisterCommandStartedEvent(object context, Action<ICommandBase> callback);
		void UnregisterCommandStartedEvent(object context, Action<ICommandBase> callback);
		void RegisterCommandCompletedEvent(object context, Action<object, ICommandBase> callback);
		void UnregisterCommandCompletedEvent(object context, Action<object, ICommandBase> callback);
		void RegisterCommandCancelledEvent(object context, Action<object, ICommandBase> callback);
		void UnregisterCommandCancelledEvent(object context, Action<object, ICommandBase> callback);
		event Action<object, ICommandBase> CommandStartedEvent;
		event Action<object, ICommandBase> CommandCompletedEvent;
		event Action<object, ICommandBase> CommandCancelledEvent;
	}
}
