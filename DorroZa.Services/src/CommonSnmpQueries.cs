using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using SnmpSharpNet;
using DorroZa.Common.Snmp;

namespace DorroZa.Services
{
    /// <summary>
    /// SNMP helpers shared by callers that work with the same bridge tables.
    /// </summary>
    public static class CommonSnmpQueries {
        /// <summary>
        /// Builds a dictionary linking IF index to port number.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="snmpCommunity"></param>
        /// <param name="deviceIp"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="portFilter">List of ports to retrieve; if null/not specified, all ports will be retrieved.</param>
        /// <returns>k = IF index, v = port number</returns>
        public static IDictionary<int, int> GetInterfaceIndexToPortNumberMapping(
                this IHighLevelSnmpClient client,
                string snmpCommunity, IPAddress deviceIp,
                CancellationToken cancellationToken, IList<Port> portFilter = null) {
            // dot1dBasePortTable contains a mapping of IF index <-> dot1dBasePort (port number).
            var dot1dBasePortTableRows =
                client.QueryTable<Dot1DBasePortTableRow>(
                    snmpCommunity, deviceIp, cancellationToken, new Oid("1.3.6.1.2.1.17.1.4.1.2")).Where(
                        row => portFilter == null || portFilter.Any(p => p.PortNumber == row.Port));
            // ToDictionary throws if two rows share an IF index. A row with a null IfIndex throws
            // when Value is read.
            return dot1dBasePortTableRows.ToDictionary(row => row.IfIndex.Value, row => (int)row.Port);
        }
    }
}
