/*
 * Contract for a disposable controller that is started and reports readiness.
 */
using System;

namespace DorroZa.Controllers
{
    public interface IAutoDiscoveryController : IDisposable
    {
        void Start();

        bool IsReady { get; }
    }
}
