/*
 * Declares SNMP reads against a device address using a community string. The operations are
 * walking the subtree under an OID into an OID-to-value map, reading a table into typed rows, and
 * fetching one or several values, in synchronous and Task-based forms, with or without
 * cancellation.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SnmpSharpNet;

namespace DorroZa.Services
{
    public interface IHighLevelSnmpClient
    {
        IDictionary<Oid, AsnType> WalkTree(string snmpCommunity, IPAddress deviceIp, Oid oid);
        IDictionary<Oid, AsnType> WalkTree(string snmpCommunity, IPAddress deviceIp, Oid oid, CancellationToken cancellationToken);

        System.Threading.Tasks.Task<IDictionary<Oid, AsnType>> WalkTreeAsync(string snmpCommunity, IPAddress deviceIp, Oid oid);
        System.Threading.Tasks.Task<IDictionary<Oid, AsnType>> WalkTreeAsync(string snmpCommunity, IPAddress deviceIp, Oid oid, CancellationToken cancellationToken);

        /// <summary>
        /// Rows must be classes with a parameterless constructor; columnOverride is optional and
        /// may be null.
        /// </summary>
        IEnumerable<TTableRow> QueryTable<TTableRow>(string snmpCommunity, IPAddress deviceIp, Oid columnOverride = null) where TTableRow : class,new();
        IEnumerable<TTableRow> QueryTable<TTableRow>(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken, Oid columnOverride = null) where TTableRow : class,new();

        System.Threading.Tasks.Task<IEnumerable<TTableRow>> QueryTableAsync<TTableRow>(string snmpCommunity, IPAddress deviceIp, Oid columnOverride = null) where TTableRow : class, new();
        System.Threading.Tasks.Task<IEnumerable<TTableRow>> QueryTableAsync<TTableRow>(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken, Oid columnOverride = null) where TTableRow : class, new();

        AsnType QuerySingleValue(string snmpCommunity, IPAddress deviceIp, Oid oid);
        /// <summary>
        /// Takes any number of OIDs and returns one variable binding array for them.
        /// </summary>
        Vb[] QueryMultipleValues(string snmpCommunity, IPAddress deviceIp, params Oid[] oids);
    }
}
