/*
 * Declares an SNMP client bound to one endpoint, with its timeout and retry count.
 */
using System;
using System.Net;
using SnmpSharpNet;

namespace DorroZa.Services
{
    public interface ISnmpClient : IDisposable
    {
        System.Net.IPEndPoint TargetEndpoint { get; }
        int Timeout { get; }
        int RetryCount { get; }

        SnmpPacket Request(Pdu pdu);
    }
}
