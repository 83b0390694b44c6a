/*
 * Declares creating an SNMP client for a community, address, port, timeout and retry count.
 */
using System.Net;

namespace DorroZa.Services
{
    public interface ISnmpClientFactory
    {
        ISnmpClient Create(string snmpCommunity, IPAddress address, int port, int timeout, int retryCount);
    }
}
