/*
 * Contract for LinkController: a disposable controller started through Start.
 */
using System;

namespace DorroZa.Controllers
{
    public interface ILinkController : IDisposable
    {
        void Start();
    }
}
