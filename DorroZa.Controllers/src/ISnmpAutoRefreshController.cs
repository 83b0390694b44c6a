/*
 * Contract for SnmpAutoRefreshController: a disposable controller started through Start.
 */
using System;

namespace DorroZa.Controllers
{
    public interface ISnmpAutoRefreshController : IDisposable
    {
        void Start();
    }
}
