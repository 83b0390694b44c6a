/*
 * Reads values from an SNMP agent, opening a fresh client from the factory for every call and
 * disposing it when the call ends. Every request goes through Request, which turns a missing reply
 * into TimeoutException and a nonzero error status into InvalidOperationException. WalkTree
 * repeats GetBulk requests from the last OID seen. QueryTable builds on WalkTree by splitting each
 * returned OID into a column and an index, and QuerySingleValue builds on QueryMultipleValues. The
 * async overloads only run the synchronous ones on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common.Snmp;
using SnmpSharpNet;

namespace DorroZa.Services
{
    /// <summary>
    /// SNMP v2c reads over ISnmpClient: single and multiple gets, subtree walks by GetBulk, and
    /// table reads into row classes marked with the SnmpEntry, SnmpIndexField and SnmpField
    /// attributes.
    /// </summary>
    public class HighLevelSnmpClient : IHighLevelSnmpClient
    {
        /// <summary>
        /// Passed with RetryCount to the client factory for every client this class creates.
        /// </summary>
        private const int Timeout = 2000;
        private const int RetryCount = 1;
        /// <summary>
        /// Upper bound on the bindings the agent may return per GetBulk request; the walk asks
        /// again from the last OID until it leaves the subtree.
        /// </summary>
        private const int MaxRepetitions = 20;

        private readonly ISnmpClientFactory m_snmpClientFactory;
        /// <summary>
        /// Agent port, 161 unless the constructor is given another.
        /// </summary>
        private readonly int m_port;

        public HighLevelSnmpClient(ISnmpClientFactory snmpClientFactory, int port = 161)
        {
            if (snmpClientFactory == null)
            {
                throw new ArgumentNullException(nameof(snmpClientFactory));
            }

            m_snmpClientFactory = snmpClientFactory;
            m_port = port;
        }

        public IDictionary<Oid, AsnType> WalkTree(string snmpCommunity, IPAddress deviceIp, Oid oid)
        {
            return WalkTree(snmpCommunity, deviceIp, oid, CancellationToken.None);
        }

        /// <summary>
        /// Every value under the subtree, in agent order. The walk ends at the first OID outside the
        /// subtree, at the end of the MIB view, or when the agent stops moving forward.
        /// </summary>
        public IDictionary<Oid, AsnType> WalkTree(string snmpCommunity, IPAddress deviceIp, Oid oid, CancellationToken cancellationToken)
        {
            var result = new Dictionary<Oid, AsnType>();
            using (var client = CreateClient(snmpCommunity, deviceIp))
            {
                // Each request starts from the last OID accepted, so the agent returns the
                // successors of that OID.
                var current = oid;
                while (true)
                {
                    // Cancellation is checked once per request, not once per binding.
                    cancellationToken.ThrowIfCancellationRequested();
                    var pdu = new Pdu(PduType.GetBulk) { NonRepeaters = 0, MaxRepetitions = MaxRepetitions };
                    pdu.VbList.Add(current);
                    var response = Request(client, pdu);
                    // An agent that returns no bindings ends the walk with what was gathered so
                    // far.
                    if (response.VbList.Count == 0)
                    {
                        return result;
                    }

                    foreach (var vb in response.VbList)
                    {
                        // The CompareTo test ends the walk when an agent returns the same OID as
                        // the one asked from, or an earlier one, which would otherwise repeat the
                        // same request forever.
                        if (vb.Value is EndOfMibView || !oid.IsRootOf(vb.Oid) || vb.Oid.CompareTo(current) <= 0)
                        {
                            return result;
                        }

                        // Keyed by OID, so a repeated OID overwrites its earlier value.
                        result[vb.Oid] = vb.Value;
                        current = vb.Oid;
                    }
                }
            }
        }

        public Task<IDictionary<Oid, AsnType>> WalkTreeAsync(string snmpCommunity, IPAddress deviceIp, Oid oid)
        {
            return WalkTreeAsync(snmpCommunity, deviceIp, oid, CancellationToken.None);
        }

        public Task<IDictionary<Oid, AsnType>> WalkTreeAsync(string snmpCommunity, IPAddress deviceIp, Oid oid, CancellationToken cancellationToken)
        {
            // Passing the token to Task.Run as well means a token that is already cancelled yields
            // a cancelled task without the walk starting.
            return Task.Run(() => WalkTree(snmpCommunity, deviceIp, oid, cancellationToken), cancellationToken);
        }

        public IEnumerable<TTableRow> QueryTable<TTableRow>(string snmpCommunity, IPAddress deviceIp, Oid columnOverride = null) where TTableRow : class, new()
        {
            return QueryTable<TTableRow>(snmpCommunity, deviceIp, CancellationToken.None, columnOverride);
        }

        /// <summary>
        /// Walks the table entry (or only the column given as override) and builds one row per
        /// index, in the order the agent returns the indexes. A value whose type does not fit its
        /// property, such as noSuchInstance, leaves the property null.
        /// </summary>
        public IEnumerable<TTableRow> QueryTable<TTableRow>(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken, Oid columnOverride = null) where TTableRow : class, new()
        {
            // The row type must carry SnmpEntry; its Oid is the table entry prefix that every cell
            // OID starts with.
            var entry = typeof(TTableRow).GetCustomAttribute<SnmpEntryAttribute>();
            if (entry == null)
            {
                throw new ArgumentException($"{typeof(TTableRow).Name} has no SnmpEntry attribute.");
            }

            var properties = typeof(TTableRow).GetProperties();
            var indexFields = properties
                .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<SnmpIndexFieldAttribute>() })
                .Where(f => f.Attribute != null)
                .ToList();
            var columns = properties
                .Select(p => new { Property = p, Attribute = p.GetCustomAttribute<SnmpFieldAttribute>() })
                .Where(f => f.Attribute != null)
                .ToList();

            // rows finds a row by its index key, and order keeps the rows in the order their first
            // cell arrived.
            var rows = new Dictionary<string, TTableRow>();
            var order = new List<TTableRow>();
            var entryLength = entry.Oid.Length;
            foreach (var value in WalkTree(snmpCommunity, deviceIp, columnOverride ?? entry.Oid, cancellationToken))
            {
                var oid = value.Key;
                // A cell OID must be the entry OID plus a column number plus at least one index
                // part. Shorter OIDs are skipped, and so are OIDs outside the entry, which a
                // column override can produce.
                if (oid.Length <= entryLength + 1 || !entry.Oid.IsRootOf(oid))
                {
                    continue;
                }

                // Example: with an entry OID of 10 parts, the OID entry.2.5 gives column = oid[10]
                // = 2, index [5] and key "5"; a two-part index 1.7 gives key "1.7".
                var column = oid[entryLength];
                var index = oid.Skip(entryLength + 1).ToArray();
                var key = string.Join(".", index);
                if (!rows.TryGetValue(key, out var row))
                {
                    row = new TTableRow();
                    // Positions count from zero within the index, and an index field whose
                    // Position lies beyond the index length stays unset.
                    foreach (var indexField in indexFields.Where(f => f.Attribute.Position < index.Length))
                    {
                        indexField.Property.SetValue(row, index[indexField.Attribute.Position]);
                    }

                    rows.Add(key, row);
                    order.Add(row);
                }

                // Every property mapped to this column receives the value, but only if the
                // property type accepts the value's runtime type.
                foreach (var field in columns.Where(f => f.Attribute.Field == column && f.Property.PropertyType.IsInstanceOfType(value.Value)))
                {
                    field.Property.SetValue(row, value.Value);
                }
            }

            // The whole walk finishes before any row is returned, so a table read holds all its
            // rows in memory at once.
            return order;
        }

        public Task<IEnumerable<TTableRow>> QueryTableAsync<TTableRow>(string snmpCommunity, IPAddress deviceIp, Oid columnOverride = null) where TTableRow : class, new()
        {
            return QueryTableAsync<TTableRow>(snmpCommunity, deviceIp, CancellationToken.None, columnOverride);
        }

        public Task<IEnumerable<TTableRow>> QueryTableAsync<TTableRow>(string snmpCommunity, IPAddress deviceIp, CancellationToken cancellationToken, Oid columnOverride = null) where TTableRow : class, new()
        {
            return Task.Run(() => QueryTable<TTableRow>(snmpCommunity, deviceIp, cancellationToken, columnOverride), cancellationToken);
        }

        /// <summary>
        /// Null when the agent has no such object or instance.
        /// </summary>
        public AsnType QuerySingleValue(string snmpCommunity, IPAddress deviceIp, Oid oid)
        {
            // Single throws unless the response holds exactly one binding.
            var value = QueryMultipleValues(snmpCommunity, deviceIp, oid).Single().Value;
            return value is Null ? null : value;
        }

        /// <summary>
        /// One Get request; the bindings come back in request order, with noSuchObject or
        /// noSuchInstance in place of values the agent lacks.
        /// </summary>
        public Vb[] QueryMultipleValues(string snmpCommunity, IPAddress deviceIp, params Oid[] oids)
        {
            using (var client = CreateClient(snmpCommunity, deviceIp))
            {
                var pdu = new Pdu(PduType.Get);
                // Bindings are added in the order of oids, and all of them go in one PDU and one
                // request.
                foreach (var oid in oids)
                {
                    pdu.VbList.Add(oid);
                }

                return Request(client, pdu).VbList.ToArray();
            }
        }

        private ISnmpClient CreateClient(string snmpCommunity, IPAddress deviceIp)
        {
            // Each call gets a new client, which the callers dispose through using.
            return m_snmpClientFactory.Create(snmpCommunity, deviceIp, m_port, Timeout, RetryCount);
        }

        private static Pdu Request(ISnmpClient client, Pdu pdu)
        {
            var response = client.Request(pdu);
            // The null check comes before reading Pdu; a missing reply is reported as a timeout
            // naming the target.
            if (response == null)
            {
                throw new TimeoutException($"No SNMP response from {client.TargetEndpoint}.");
            }

            // The message carries the agent's ErrorIndex, which points at the binding the error
            // refers to.
            if (response.Pdu.ErrorStatus != 0)
            {
                throw new InvalidOperationException($"SNMP error status {response.Pdu.ErrorStatus} at index {response.Pdu.ErrorIndex} from {client.TargetEndpoint}.");
            }

            return response.Pdu;
        }
    }
}
