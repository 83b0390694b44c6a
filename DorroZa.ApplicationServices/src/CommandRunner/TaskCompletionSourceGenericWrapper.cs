/*
 * Forwards cancellation and faults to a typed TaskCompletionSource; like the wrapped source, each
 * call throws InvalidOperationException if the task has already finished.
 */
using System;
using System.Threading.Tasks;

namespace DorroZa.ApplicationServices.CommandRunner
{
  public class TaskCompletionSourceGenericWrapper<T> : TaskCompletionSourceWrapper
  {
    private readonly TaskCompletionSource<T> m_taskCompletionSource;

    public TaskCompletionSourceGenericWrapper(TaskCompletionSource<T> taskCompletionSource)
    {
      m_taskCompletionSource = taskCompletionSource;
    }

    public override void SetCanceled()
    {
        m_taskCompletionSource.SetCanceled();
    }

    public override void SetException(Exception exception)
    {
        m_taskCompletionSource.SetException(exception);
    }
  }
}
