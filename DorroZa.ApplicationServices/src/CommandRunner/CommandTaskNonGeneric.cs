/*
 * Non-generic counterpart of CommandTaskGeneric: completes the caller-facing task with null, with
 * cancellation or with the fault of the executing task.
 */
using System;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.CommandRunner
{
  internal class CommandTaskNonGeneric : CommandTask
  {
    private readonly TaskCompletionSource<object> m_taskCompletionSource;

    public CommandTaskNonGeneric(ICommandBase command, Task executingTask, ContextInformation contextInformation)
      : base(command, executingTask, contextInformation)
    {
      m_taskCompletionSource = new TaskCompletionSource<object>();
      TaskCompletionSource = new TaskCompletionSourceGenericWrapper<object>(m_taskCompletionSource);
      executingTask.ContinueWith(t =>
      {
        if (t.IsCanceled) 
        {
          m_taskCompletionSource.SetCanceled();
        }
        else if (t.IsFaulted)
        {
          var exception = t.Exception.UnpackSingleAggregatedOrSelf();
          // A thrown OperationCanceledException faults the executing task, so it is mapped to
          // cancellation here.
          if (exception is OperationCanceledException)
          {
            m_taskCompletionSource.SetCanceled();
          }
          else
          {
            // The whole AggregateException is stored as one exception, so awaiting callers receive
            // that AggregateException rather than the command's own exception.
            m_taskCompletionSource.SetException(t.Exception);
          }
        }
        else
        {
          m_taskCompletionSource.SetResult(null);
        }
      });
    }

    public override TaskCompletionSourceWrapper TaskCompletionSource { get; }

    public Task Task
    {
      get { return m_taskCompletionSource.Task; }
    }
  }
}
