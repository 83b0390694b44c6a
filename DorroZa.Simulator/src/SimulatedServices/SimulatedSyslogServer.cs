/*
 * Syslog server that does nothing: Start and Stop have no effect. Both RegisterConsumer overloads
 * drop the callback, so it is never invoked, and return one shared disposable whose Dispose does
 * nothing.
 */
using System;
using System.Net;
using DorroZa.Syslog;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedSyslogServer : IServer
    {
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public IDisposable RegisterConsumer(Action<IPAddress, DorroZa.Syslog.IMessage> callback)
        {
            return s_dumbdisposable;
        }

        public IDisposable RegisterConsumer(IPAddress sender, Action<IPAddress, DorroZa.Syslog.IMessage> callback)
        {
            return s_dumbdisposable;
        }

        private static readonly IDisposable s_dumbdisposable = new DumbDisposable();

        private class DumbDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
