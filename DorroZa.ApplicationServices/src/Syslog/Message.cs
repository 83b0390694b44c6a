/*
 * Immutable record of one received syslog line, holding the sender's address and the UTC time the
 * line was stamped with.
 */
using System;
using System.Net;

namespace DorroZa.ApplicationServices.Syslog
{
    public class Message
    {
        public Message(IPAddress address, DateTime timestampUtc, string line)
        {
            Address = address;
            Line = line;
            TimestampUtc = timestampUtc;
        }

        public IPAddress Address { get; }
        public DateTime TimestampUtc { get; }
        public string Line { get; }
    }
}
