/*
 * Loads syslog messages from a path and saves them to one, grouped into mutable lists keyed by
 * source IP address.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.Syslog;

namespace DorroZa.ApplicationServices.Syslog.Persistence
{
    public interface ISyslogSerializer
    {
        IDictionary<IPAddress, List<Message>> Load(string path);
        void Save(string path, IDictionary<IPAddress, List<Message>> messages);
    }
 }
