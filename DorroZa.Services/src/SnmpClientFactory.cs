/*
 * Creates a new SnmpClient on each call from an address and port; the caller owns the returned
 * client and must dispose it.
 */
using System.Net;

namespace DorroZa.Services
{
    public class SnmpClientFactory : ISnmpClientFactory
    {
        #region ISnmpClientFactory Members

        public ISnmpClient Create(string snmpCommunity, IPAddress address, int port, int timeout, int retryCount)
        {
            return new SnmpClient(snmpCommunity, new IPEndPoint(address, port), timeout, retryCount);
        }
        #endregion
    }
}
