/*
 * Declares a trap receiver with start and stop, a trap event, and an event raised when its server
 * thread fails.
 */
using System;
using System.Net;
using SnmpSharpNet;

namespace DorroZa.Services
{
    public interface ISnmpTrapHost : IDisposable
    {
        event Action<DateTime, IPAddress, Oid, VbCollection> TrapEvent;
        void Start();
        void Stop();
        event Action<Exception> ServerThreadFailed;
    }
}
