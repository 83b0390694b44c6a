/*
 * Caps how many commands are handed to the inner Service at once and holds the rest in arrival
 * order. RunCommand queues a start delegate and a cancel action side by side and returns a task
 * owned by the caller. StartNextCommand starts the head of the queue whenever a slot is free. When
 * an inner task ends, its continuation frees the slot, starts the next buffered command and copies
 * the outcome to the caller's task. The queues and the counter are only touched under the lock on
 * m_buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.ApplicationServices.CommandRunner
{
  public class BufferedService : ICommandRunnerService
  {
    private readonly ICommandRunnerService m_realService;
    /// <summary>
    /// Four slots per processor with a floor of eight, so 16 on a 4-core machine and 8 on a 1-core
    /// one.
    /// </summary>
    private readonly int m_maxConcurrency = Math.Max(8, Environment.ProcessorCount*4);
    private readonly Queue<BufferedCommand> m_buffer = new Queue<BufferedCommand>();
    /// <summary>
    /// Cancels the caller's task of each buffered command; kept in the same order as m_buffer.
    /// </summary>
    private readonly Queue<Action> m_bufferCancels = new Queue<Action>();
    /// <summary>
    /// Counts commands started on the inner service whose tasks have not yet finished.
    /// </summary>
    private int m_currentConcurrency;

    public BufferedService(IUIThreadSynchronizer uiThreadSynchronizer, IAppSettings appSettings, IRunningCommands runningCommands, ILog log)
    {
      m_realService = new Service(uiThreadSynchronizer, appSettings, runningCommands, log);
    }

    public Task RunCommand(object context, ICommand command)
    {
      lock (m_buffer)
      {
        // This task is finished either by the continuation below once the command has started, or
        // by CancelAll while the command still waits. StartNextCommand drops the cancel action
        // when the command starts, so CancelAll only reaches waiting commands.
        var buffered = new TaskCompletionSource<object>();
        m_bufferCancels.Enqueue(() => buffered.TrySetCanceled());
        m_buffer.Enqueue(new BufferedCommand(() =>
          StartSafely(() => m_realService.RunCommand(context, command)).ContinueWith(t =>
          {
            lock (m_buffer)
            {
              // Frees this command's slot, which the next buffered command takes at once.
              m_currentConcurrency--;
              if (m_buffer.Any())
              {
                StartNextCommand();
              }
            }
            // The caller's task is completed after the lock is released, so continuations that
            // SetResult runs inline do not run under it.
            if (t.Status == TaskStatus.RanToCompletion)
            {
              buffered.SetResult(null);
            }
            else if (t.Status == TaskStatus.Canceled)
            {
              buffered.SetCanceled();
            }
            else
            {
              // This branch also covers a synchronous throw that StartSafely turned into a faulted
              // task.
              buffered.SetException(t.Exception.UnpackSingleAggregatedOrSelf());
            }
          })
        ));
        // Starts the head of the queue, which may be an older command than this one; if all slots
        // are busy, this command waits for a finishing command's continuation.
        StartNextCommand();
        return buffered.Task;
      }
    }

    /// <summary>
    /// Same flow as the non-generic overload, except that the inner result is passed on to the
    /// caller's task.
    /// </summary>
    public Task<T> RunCommand<T>(object context, ICommand<T> command)
    {
      lock (m_buffer)
      {
        var buffered = new TaskCompletionSource<T>();
        m_bufferCancels.Enqueue(() => buffered.TrySetCanceled());
        m_buffer.Enqueue(new BufferedCommand(() =>
          StartSafely<T>(() => m_realService.RunCommand(context, command)).ContinueWith(t =>
          {
            lock (m_buffer)
            {
              m_currentConcurrency--;
              if (m_buffer.Any())
              {
                StartNextCommand();
              }
            }
            if (t.Status == TaskStatus.RanToCompletion)
            {
              buffered.SetResult(t.Result);
            }
            else if (t.Status == TaskStatus.Canceled)
            {
              buffered.SetCanceled();
            }
            else
            {
              buffered.SetException(t.Exception.UnpackSingleAggregatedOrSelf());
            }
          })
        ));
        StartNextCommand();
        return buffered.Task;
      }
    }

    /// <summary>
    /// Needs the lock on m_buffer and a non-empty buffer; RunCommand enqueues before calling it and
    /// the continuations check Any first.
    /// </summary>
    private void StartNextCommand()
    {
      if (m_currentConcurrency < m_maxConcurrency)
      {
        m_currentConcurrency++;
        try
        {
          // Drops the matching cancel action so both queues stay aligned and CancelAll cannot
          // touch a task that the continuation will complete.
          m_bufferCancels.Dequeue();
          m_buffer.Dequeue().Execute();
        }
        catch
        {
          // If starting throws, the slot is given back and the dequeued command is dropped.
          m_currentConcurrency--;
        }
      }
    }

    /// <summary>
    /// Turns a synchronous throw from the inner RunCommand into a faulted task, such as the
    /// OperationCanceledException that Service throws while cancelling, so the continuation still
    /// runs and frees the slot.
    /// </summary>
    private static Task StartSafely(Func<Task> start)
    {
      try
      {
        return start();
      }
      catch (Exception ex)
      {
        return Task.FromException(ex);
      }
    }

    private static Task<T> StartSafely<T>(Func<Task<T>> start)
    {
      try
      {
        return start();
      }
      catch (Exception ex)
      {
        return Task.FromException<T>(ex);
      }
    }

    public Task CancelAll()
    {
      Action[] cancels;
      Task result;
      lock (m_buffer)
      {
        // Buffered commands are discarded and their tasks cancelled; commands already handed to
        // the inner service are cancelled by it.
        cancels = m_bufferCancels.ToArray();
        m_bufferCancels.Clear();
        m_buffer.Clear();
        result = m_realService.CancelAll();
      }
      // These run after the lock is released; TrySetCanceled leaves an already finished task as it
      // is.
      foreach (var cancel in cancels)
      {
        cancel();
      }
      return result;
    }

    /// <summary>
    /// Buffered commands that have not started are not counted here, and IsIdle below does not
    /// count them either.
    /// </summary>
    public bool IsAnyCommandRunning
    {
      get
      {
        return m_realService.IsAnyCommandRunning;
      }
    }

    public bool IsIdle(object context)
    {
      return m_realService.IsIdle(context);
    }

    /// <summary>
    /// Registrations and events go straight to the inner service, so callbacks receive that
    /// service's arguments.
    /// </summary>
    public void RegisterCommandProgressEvent(object context, Action<int, string> callback)
    {
      m_realService.RegisterCommandProgressEvent(context, callback);
    }

    public void UnregisterCommandProgressEvent(object context, Action<int, string> callback)
    {
      m_realService.UnregisterCommandProgressEvent(context, callback);
    }

    public void RegisterIdleChangedEvent(object context, Action<bool> callback)
    {
      m_realService.RegisterIdleChangedEvent(context, callback);
    }

    public void UnregisterIdleChangedEvent(object context, Action<bool> callback)
    {
      m_realService.UnregisterIdleChangedEvent(context, callback);
    }

    public void RegisterCommandStartedEvent(object context, Action<ICommandBase> callback)
    {
      m_realService.RegisterCommandStartedEvent(context, callback);
    }

    public void UnregisterCommandStartedEvent(object context, Action<ICommandBase> callback)
    {
      m_realService.UnregisterCommandStartedEvent(context, callback);
    }

    public void RegisterCommandCompletedEvent(object context, Action<object, ICommandBase> callback)
    {
      m_realService.RegisterCommandCompletedEvent(context, callback);
    }

    public void UnregisterCommandCompletedEvent(object context, Action<object, ICommandBase> callback)
    {
      m_realService.UnregisterCommandCompletedEvent(context, callback);
    }

    public void RegisterCommandCancelledEvent(object context, Action<object, ICommandBase> callback)
    {
      m_realService.RegisterCommandCancelledEvent(context, callback);
    }

    public void UnregisterCommandCancelledEvent(object context, Action<object, ICommandBase> callback)
    {
      m_realService.UnregisterCommandCancelledEvent(context, callback);
    }

    public event Action<object, ICommandBase> CommandStartedEvent
    {
      add { m_realService.CommandStartedEvent += value; }
      remove { m_realService.CommandStartedEvent -= value; }
    }

    public event Action<object, ICommandBase> CommandCompletedEvent
    {
      add { m_realService.CommandCompletedEvent += value; }
      remove { m_realService.CommandCompletedEvent -= value; }
    }

    public event Action<object, ICommandBase> CommandCancelledEvent
    {
      add { m_realService.CommandCancelledEvent += value; }
      remove { m_realService.CommandCancelledEvent -= value; }
    }
  }
}
