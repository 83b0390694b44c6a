/*
 * Stands in for the high-level SNMP client and answers every query without network traffic. Walks
 * return an empty dictionary, table queries yield no rows, a single-value query returns null, and
 * a multi-value query reports each requested OID as NoSuchInstance. The asynchronous overloads
 * wrap these synchronous results in completed tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SnmpSharpNet;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedHighLevelSnmpClient
        : IHighLevelSnmpClient
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedHighLevelSnmpClient(ISimulatorApplication simulatorApplication)
        {
            m_simulatorApplication = simulatorApplication;
        }

        public IDictionary<Oid, AsnType> WalkTree(string snmpCommunity, IPAddress deviceIp, Oid oid)
        {
            return new Dictionary<Oid, AsnType>();
        }

        public IDictionary<Oid, AsnType> WalkTree(string snmpCommunity, IPAddress deviceIp, Oid oid, CancellationToken cancellationToken)
        {
            return new Dictionary<Oid, AsnType>();
        }

        public Task<IDictionary<Oid, AsnType>> WalkTreeAsync(string snmpCommunity, IPAddress deviceIp, Oid oid)
        {
            // Task.FromResult returns an already completed task, so an awaiting caller continues
            // synchronously.
            return Task.FromResult(WalkTree(snmpCommunity, deviceIp, oid));
        }

        public Task<IDictionary<Oid, AsnType>> WalkTreeAsync(string snmpCommunity, IPAddress deviceIp, Oid oid, CancellationToken cancellationToken)
        {
            return Task.FromResult(WalkTree(snmpCommunity, deviceIp, oid, cancellationToken));
        }

        public IEnumerable<TTableRow> QueryTable<TTableRow>(string snmpCommunity, IPAddress deviceIp, Oid columnOverride = null) where TTableRow : class, new()
        {
            // Because this is an iterator, yield break produces an empty sequence, and the body
            // runs only when the result is enumerated.
            yield break;
        }

        public IEnumerable<TTableRow> QueryTable<TTableRow>(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken, Oid columnOverride = null) where TTableRow : class, new()
        {
            yield break;
        }

        public Task<IEnumerable<TTableRow>> QueryTableAsync<TTableRow>(string snmpCommunity, IPAddress deviceIp, Oid columnOverride = null) where TTableRow : class, new()
        {
            // The task holds the lazy empty iterator itself, not a materialized list.
            return Task.FromResult(QueryTable<TTableRow>(snmpCommunity, deviceIp, columnOverride));
        }

        public Task<IEnumerable<TTableRow>> QueryTableAsync<TTableRow>(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken, Oid columnOverride = null) where TTableRow : class, new()
        {
            return Task.FromResult(QueryTable<TTableRow>(snmpCommunity, deviceIp, cancellationToken, columnOverride));
        }

        public AsnType QuerySingleValue(string snmpCommunity, IPAddress deviceIp, Oid oid)
        {
            return null;
        }

        public Vb[] QueryMultipleValues(string snmpCommunity, IPAddress deviceIp, params Oid[] oids)
        {
            // Yields one binding per requested OID in the same order, each with a NoSuchInstance
            // value; for example, three OIDs give a three-element array. A null oids array makes
            // Select throw ArgumentNullException.
            return oids.Select(oid => new Vb(oid, new NoSuchInstance())).ToArray();
        }
    }
}
