/*
 * Contract for SnmpTrapController: a disposable controller started through Start.
 */
using System;

namespace DorroZa.Controllers
{
    public interface ISnmpTrapController : IDisposable
    {
        void Start();
    }
}
