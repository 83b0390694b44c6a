/*
 * Declares queries against a device by IP and MAC or by IP and SNMP community: address details and
 * changes, LLDP connections, per-port communication data and basic unit data.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface IDeviceQuery
    {
        IpConfigDetails GetDetails(IPAddress ip, MacAddress mac);

        /// <summary>
        /// Changes address, netmask, hostname, location and gateway in a single call.
        /// </summary>
        void ConfigSet(IPAddress ip, MacAddress mac, IPAddress newIp, IPAddress newNetmask,
            string hostname, string location, IPAddress gateway);

        IList<LldpConnectionItem> GetConnections(string snmpCommunity, IPAddress deviceIp,
            CancellationToken cancellationToken);

        CommunicationDetails GetCommunicationDetails(string snmpCommunity, IPAddress deviceIp, Port localPort,
            CancellationToken cancellationToken);

        /// <summary>
        /// Returns one summary per port in the given list.
        /// </summary>
        IList<CommunicationSummary> GetCommunicationSummary(string snmpCommunity, IPAddress deviceIp,
            IList<Port> localPorts, CancellationToken cancellationToken);

        DeviceDetails GetBasicUnitData(IPAddress peer, string readCommunity, CancellationToken cancellationToken);
    }
}
