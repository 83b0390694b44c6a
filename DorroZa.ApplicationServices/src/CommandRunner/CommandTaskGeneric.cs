/*
 * Turns a command's executing task into the caller-facing Task<T>, copying over its result,
 * cancellation or fault once the executing task ends.
 */
using System;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.CommandRunner
{
  internal class CommandTaskGeneric<T> : CommandTask
  {
    private readonly TaskCompletionSource<T> m_taskCompletionSource;

    public CommandTaskGeneric(ICommandBase command, Task<T> executingTask, ContextInformation contextInformation)
      : base(command, executingTask, contextInformation)
    {
      m_taskCompletionSource = new TaskCompletionSource<T>();
      TaskCompletionSource = new TaskCompletionSourceGenericWrapper<T>(m_taskCompletionSource);
      // This is registered while the executing task is still unstarted, so it fires once the
      // command runs. If the task never starts, as for commands that CancelAll removes, Service
      // completes the caller's task through the wrapper instead.
      executingTask.ContinueWith(t =>
      {
        if (t.IsCanceled)
        {
          m_taskCompletionSource.SetCanceled();
        }
        else if (t.IsFaulted)
        {
          var exception = t.Exception.UnpackSingleAggregatedOrSelf();
          // A command that throws OperationCanceledException leaves its task faulted, because that
          // task has no cancellation token, so this case also counts as cancelled.
          if (exception is OperationCanceledException)
          {
            m_taskCompletionSource.SetCanceled();
          }
          else
          {
            // The inner exceptions of the AggregateException are passed, so awaiting callers see
            // the original inner exceptions.
            m_taskCompletionSource.SetException(t.Exception.InnerExceptions);
          }
        }
        else
        {
          m_taskCompletionSource.SetResult(t.Result);
        }
      });
    }

    public override TaskCompletionSourceWrapper TaskCompletionSource { get; }

    public Task<T> Task
    {
      get { return m_taskCompletionSource.Task; }
    }
  }
}
