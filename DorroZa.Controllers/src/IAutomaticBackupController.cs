/*
 * Contract for a disposable controller whose work begins when Start is called.
 */
using System;

namespace DorroZa.Controllers
{
    public interface IAutomaticBackupController : IDisposable
    {
        void Start();
    }
}
