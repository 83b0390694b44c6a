/*
 * Declares a runner of network-wide tasks. Each task is built from a cancellation token that the
 * runner supplies, and the runner exposes its idle state with a change event and a way to cancel
 * the running task.
 */
using System;
using System.Threading.Tasks;

namespace DorroZa.ApplicationServices
{
    public interface INetworkWideTaskRunner
    {
        bool IsIdle { get; }
        event Action IsIdleChanged;
        void CancelRunning();
        Task Run(Func<System.Threading.CancellationToken, Task> taskConstructor);
        Task<T> Run<T>(Func<System.Threading.CancellationToken, Task<T>> taskConstructor);
    }
}
