/*
 * Exposes syslog message buffers keyed by source IP address and can export one address's messages
 * to a path. It raises events for each arriving message and for buffer reloads, and it is
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using DorroZa.Syslog;

namespace DorroZa.ApplicationServices.Syslog
{
    public interface IService : IDisposable
    {
        event Action<Message> MessageArrived;
        /// <summary>
        /// Hands subscribers the whole reloaded dictionary of per-address message arrays at once.
        /// </summary>
        event Action<IDictionary<IPAddress, Message[]>> SyslogBuffersReloaded;

        IDictionary<IPAddress, Message[]> SyslogBuffers { get; }

        void ExportLogMessages(IPAddress address, string path);
    }
}
