/*
 * Result-type-free handle for cancelling or faulting a caller's task.
 */
using System;

namespace DorroZa.ApplicationServices.CommandRunner
{
    public abstract class TaskCompletionSourceWrapper
    {
        public abstract void SetCanceled();

        public abstract void SetException(Exception exception);
    }
}
