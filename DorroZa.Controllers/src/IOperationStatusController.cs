/*
 * Contract for OperationStatusController: a disposable controller started through Start.
 */
using System;

namespace DorroZa.Controllers
{
    public interface IOperationStatusController : IDisposable
    {
        void Start();
    }
}
