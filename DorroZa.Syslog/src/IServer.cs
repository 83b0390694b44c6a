/*
 * Contract for a startable, stoppable syslog listener that delivers parsed messages to registered
 * callbacks.
 */
using System;
using System.Net;

namespace DorroZa.Syslog
{
    public interface IServer
    {
        void Start ();
        void Stop ();
        IDisposable RegisterConsumer (Action<IPAddress, IMessage> callback);
        IDisposable RegisterConsumer (IPAddress sender, Action<IPAddress, IMessage> callback);
    }
}
