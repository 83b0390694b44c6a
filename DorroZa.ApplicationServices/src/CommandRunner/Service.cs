/*
 * Runs commands per context. Each context object gets a FIFO queue whose head is the only running
 * command, while separate contexts run side by side on the default task scheduler. RunCommand
 * wraps a command in a cold task and a CommandTask, appends it, and starts it only if the queue
 * was empty. The worker runs Prepare and Apply on the UI thread and Execute on itself;
 * StartNextTask then dequeues the command and starts the next one. Queue changes happen under
 * m_lock, and CancelAll sets m_cancelling to reject new commands until every queue has drained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.ApplicationServices.CommandRunner
{
  public class Service : ICommandRunnerService
  {
    private readonly object m_lock = new object();
    /// <summary>
    /// True from the start of CancelAll until its background task has finished; while it is set,
    /// RunCommand throws OperationCanceledException.
    /// </summary>
    private bool m_cancelling;
    /// <summary>
    /// Maps each context object to its queue and callbacks; an entry is created on first use and
    /// removed by GarbageCollect once its queue and callback lists are empty.
    /// </summary>
    private readonly IDictionary<object, ContextInformation> m_contexts = new Dictionary<object, ContextInformation>();
    private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
    private readonly IAppSettings m_appSettings;
    private readonly IRunningCommands m_runningCommands;
    private readonly ILog m_log;

    public Service(IUIThreadSynchronizer uiThreadSynchronizer, IAppSettings appSettings,
      IRunningCommands runningCommands, ILog log) 
    {
      if (uiThreadSynchronizer == null)
      {
        throw new ArgumentNullException("uiThreadSynchronizer");
      }
      if (appSettings == null)
      {
        throw new ArgumentNullException("appSettings");
      }
      if (runningCommands == null)
      {
        throw new ArgumentNullException("runningCommands");
      }
      if (log == null)
      {
        throw new ArgumentNullException("log");
      }

      m_uiThreadSynchronizer = uiThreadSynchronizer;
      m_appSettings = appSettings; 
      m_runningCommands = runningCommands;
      m_log = log;
    }

    /// <summary>
    /// Builds the worker body shared by both task kinds; it returns the Execute result, or null for
    /// a non-generic command.
    /// </summary>
    private Func<object> CreateTaskFunc(ContextInformation contextInformation, ICommandBase command)
    {
      return () =>
      {
        m_runningCommands.Register(command);
        try
        {
          // Progress goes to the UI thread asynchronously, so progress callbacks do not block
          // Execute.
          ICommandStatusReporter commandStatusReporter = new GenericCommandStatusReporter((percent, status) =>
            m_uiThreadSynchronizer.CallAsync(() => contextInformation.FireCommandProgress(percent, status)));

          // Prepare and Apply run on the UI thread, Execute on this worker.
          m_uiThreadSynchronizer.Call(command.Prepare);
          object result = CallExecuteOnCommand(command, commandStatusReporter);
          m_uiThreadSynchronizer.Call(command.Apply);

          // Completion notifications fire only on success; an exception from Execute skips them.
          contextInformation.FireCommandCompleted(command);
          CommandCompletedEvent?.Invoke(contextInformation.Context, command);

          return result;
        }
        finally
        {
          m_runningCommands.Unregister(command);
          // Dequeues this command and starts the next one before the task itself finishes, also
          // when the command threw, so the context's queue keeps draining.
          StartNextTask(contextInformation);
        }
      };
    }

    private object CallExecuteOnCommand(ICommandBase command, ICommandStatusReporter commandStatusReporter)
    {
      // Non-generic commands yield null. For a generic one, Execute is found through its
      // ICommand<> interface, and Single throws if the type implements none or several.
      if (command is ICommand)
      {
        ((ICommand)command).Execute(commandStatusReporter);
        return null;
      }
      try
      {
        return command.GetType().GetInterfaces()
          .Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof (ICommand<>))
          .GetMethod("Execute").Invoke(command, new object[] { commandStatusReporter });
      }
      catch (TargetInvocationException ex)
      {
        // The command's own exception, so a cancelled command still reads as cancelled.
        ex.InnerException.Rethrow();
        // Reached only if Rethrow returns; the TargetInvocationException itself is then rethrown.
        throw;
      }
    }

    private Task ScheduleTask(ContextInformation contextInformation, ICommand command)
    {
      // The task is created without being started; StartTask starts it once the command reaches
      // the head of its queue.
      return new Task(() => CreateTaskFunc(contextInformation, command)());
    }

    private Task<T> ScheduleTask<T>(ContextInformation contextInformation, ICommand<T> command)
    {
      // The object from the worker body is cast back to T, which unboxes the result when T is a
      // value type.
      return new Task<T>(() => (T)CreateTaskFunc(contextInformation, command)());
    }

    private Task RunCommandOnQueue(ContextInformation contextInformation, ICommand command)
    {
      if (m_cancelling)
      {
        throw new OperationCanceledException();
      }
      var commandTask = new CommandTaskNonGeneric(command, ScheduleTask(contextInformation, command), contextInformation);
      EnqueueAndStartFirstTask(contextInformation, commandTask);
      return commandTask.Task;
    }

    private Task<T> RunCommandOnQueue<T>(ContextInformation contextInformation, ICommand<T> command)
    {
      var commandTask = new CommandTaskGeneric<T>(command, ScheduleTask(contextInformation, command), contextInformation);
      EnqueueAndStartFirstTask(contextInformation, commandTask);
      return commandTask.Task;
    }

    /// <summary>
    /// A count of 1 means the queue was empty, so the context turns busy and the command starts
    /// now; otherwise it waits for StartNextTask. Example: two commands for one context run one
    /// after the other, while a command for another context starts at once.
    /// </summary>
    private void EnqueueAndStartFirstTask(ContextInformation contextInformation, CommandTask commandTask)
    {
      contextInformation.CommandQueue.Add(commandTask);
      if (contextInformation.CommandQueue.Count == 1)
      {
          contextInformation.FireIdleChanged(false);
        StartTask(contextInformation, commandTask);
      }
    }

    /// <summary>
    /// Started callbacks fire before the task is scheduled, on the calling thread, which is either
    /// the caller of RunCommand or the worker of the previous command.
    /// </summary>
    private void StartTask(ContextInformation contextInformation, CommandTask commandTask)
    {
      contextInformation.FireCommandStarted(commandTask.Command);
      CommandStartedEvent?.Invoke(contextInformation.Context, commandTask.Command);
      commandTask.ExecutingTask.Start(TaskScheduler.Default);
    }

    public Task RunCommand(object context, ICommand command)
    {
      lock (m_lock)
      {
        if (m_cancelling)
        {
          throw new OperationCanceledException();
        }
        return RunCommandOnQueue(GetContextInformation(context), command);
      }
    }

    public Task<T> RunCommand<T>(object context, ICommand<T> command)
    {
      lock (m_lock)
      {
        if (m_cancelling)
        {
          throw new OperationCanceledException();
        }
        return RunCommandOnQueue(GetContextInformation(context), command);
      }
    }

    /// <summary>
    /// Adds an empty entry for an unknown context, so an Unregister call first creates one and
    /// GarbageCollect removes it again if nothing remains.
    /// </summary>
    private ContextInformation GetContextInformation(object context)
    {
      ContextInformation result;
      if (!m_contexts.TryGetValue(context, out result))
      {
        m_contexts.Add(context, result = new ContextInformation(context));
      }
      return result;
    }

    private void RemoveContextInformation(ContextInformation contextInformation)
    {
      m_contexts.Remove(contextInformation.Context);
    }

    private void GarbageCollect(ContextInformation contextInformation)
    {
      if (contextInformation.MayBeGarbageCollected)
      {
        RemoveContextInformation(contextInformation);
      }
    }

    private void StartNextTask(ContextInformation contextInformation)
    {
      lock (m_lock)
      {
        // Index 0 is the command whose worker is finishing, because only the head of a queue runs.
        contextInformation.CommandQueue.RemoveAt(0);
        if (contextInformation.CommandQueue.Any())
        {
          StartTask(contextInformation, contextInformation.CommandQueue.First());
        }
        else
        {
          contextInformation.FireIdleChanged(true);
          GarbageCollect(contextInformation);
        }
        // Wakes the CancelAll background task that waits for all queues to drain.
        Monitor.Pulse(m_lock);
      }
    }

    /// <summary>
    /// Returns a task that finishes when every queue is empty. The outer lock is held while the
    /// background task is queued, so that task waits for it. Inside, commands that have not started
    /// are cancelled and the head of each queue is asked to cancel. Monitor.Wait releases m_lock so
    /// that finishing workers can enter StartNextTask and pulse.
    /// </summary>
    public Task CancelAll()
    {
      lock (m_lock)
      {
        m_cancelling = true;
        try
        {
#pragma warning disable 4014
          return Task.Run(() =>
#pragma warning restore 4014
            {
              try
              {
                lock (m_lock)
                {
                  foreach (var kvp in m_contexts)
                  {
                    CancelAllNonStartedTasks(kvp.Value.CommandQueue);
                    CancelAllStartedTasks(kvp.Value.CommandQueue);
                  }
                  while (m_contexts.Any(kvp => kvp.Value.CommandQueue.Any()))
                  {
                    Monitor.Wait(m_lock);
                  }
                }
              }
              finally
              {
                m_cancelling = false;
              }
            });
        }
        catch
        {
          // Reached only if Task.Run itself throws; clearing the flag lets RunCommand work again.
          m_cancelling = false;
          throw;
        }
      }
    }

    /// <summary>
    /// Counts waiting commands as well as the running head of each queue.
    /// </summary>
    public bool IsAnyCommandRunning
    {
      get
      {
        lock (m_lock)
        {
          return m_contexts.Any(kvp => kvp.Value.CommandQueue.Any());
        }
      }
    }

    public bool IsIdle(object context)
    {
      lock (m_lock)
      {
        ContextInformation contextInformation;
        // A context never seen, or already garbage-collected, counts as idle.
        return !m_contexts.TryGetValue(context, out contextInformation) || !contextInformation.CommandQueue.Any();
      }
    }

    /// <summary>
    /// Register methods add to the context's own list; the matching Unregister also removes the
    /// context entry once nothing is left in it.
    /// </summary>
    public void RegisterCommandProgressEvent(object context, Action<int, string> callback)
    {
        GetContextInformation(context).AddCommandProgressCallback(callback);
    }

    public void UnregisterCommandProgressEvent(object context, Action<int, string> callback)
    {
      lock (m_lock)
      {
        var contextInformation = GetContextInformation(context);
        contextInformation.RemoveCommandProgressCallback(callback);
        GarbageCollect(contextInformation);
      }
    }

    public void RegisterIdleChangedEvent(object context, Action<bool> callback)
    {
      GetContextInformation(context).AddIdleChangedCallback(callback);
    }

    public void UnregisterIdleChangedEvent(object context, Action<bool> callback)
    {
      lock (m_lock)
      {
        var contextInformation = GetContextInformation(context);
        contextInformation.RemoveIdleChangedCallback(callback);
        GarbageCollect(contextInformation);
      }
    }

    public void RegisterCommandStartedEvent(object context, Action<ICommandBase> callback)
    {
      GetContextInformation(context).AddCommandStartedCallback(callback);
    }

    public void UnregisterCommandStartedEvent(object context, Action<ICommandBase> callback)
    {
      lock (m_lock)
      {
        var contextInformation = GetContextInformation(context);
        contextInformation.RemoveCommandStartedCallback(callback);
        GarbageCollect(contextInformation);
      }
    }

    public void RegisterCommandCompletedEvent(object context, Action<object, ICommandBase> callback)
    {
      GetContextInformation(context).AddCommandCompletedCallback(callback);
    }

    public void UnregisterCommandCompletedEvent(object context, Action<object, ICommandBase> callback)
    {
      lock (m_lock)
      {
        var contextInformation = GetContextInformation(context);
        contextInformation.RemoveCommandCompletedCallback(callback);
        GarbageCollect(contextInformation);
      }
    }

    public void RegisterCommandCancelledEvent(object context, Action<object, ICommandBase> callback)
    {
      GetContextInformation(context).AddCommandCancelledCallback(callback);
    }

    public void UnregisterCommandCancelledEvent(object context, Action<object, ICommandBase> callback)
    {
      lock (m_lock)
      {
        var contextInformation = GetContextInformation(context);
        contextInformation.RemoveCommandCancelledCallback(callback);
        GarbageCollect(contextInformation);
      }
    }

    /// <summary>
    /// Removes every entry after the head. Those tasks were never started, so their CommandTask
    /// continuation never runs and the caller's task is cancelled here directly.
    /// </summary>
    private void CancelAllNonStartedTasks(IList<CommandTask> commandQueue)
    {
      while (commandQueue.Count() > 1)
      {
        var commandTask = commandQueue[1];
        commandTask.ContextInformation.FireCommandCancelled(commandTask.Command);
        CommandCancelledEvent?.Invoke(commandTask.ContextInformation.Context, commandTask.Command);
        commandTask.TaskCompletionSource.SetCanceled();
        commandQueue.Remove(commandTask);
      }
    }

    private void CancelAllStartedTasks(IList<CommandTask> commandQueue)
    {
      // The head keeps running until the command reacts to Cancel; its worker's StartNextTask then
      // empties the queue.
      if (commandQueue.Any())
      {
        commandQueue[0].Command.Cancel();
      }
    }

    /// <summary>
    /// Service-wide events, raised alongside the per-context callbacks with the context object as
    /// first argument.
    /// </summary>
    public event Action<object, ICommandBase> CommandStartedEvent;
    public event Action<object, ICommandBase> CommandCancelledEvent;
    public event Action<object, ICommandBase> CommandCompletedEvent;
  }
}
