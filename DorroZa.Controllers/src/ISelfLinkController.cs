/*
 * Contract for SelfLinkController: a disposable controller started through Start.
 */
using System;

namespace DorroZa.Controllers
{
    public interface ISelfLinkController : IDisposable
    {
        void Start();
    }
}
