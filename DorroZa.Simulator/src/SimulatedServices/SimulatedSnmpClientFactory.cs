/*
 * Create wraps its arguments in a SimulatedSnmpClient. The client keeps the timeout and retry
 * count only as properties: it answers at once and never waits or retries. Its only link to the
 * model is the check that some simulated device owns the target address.
 */
using System;
using System.Linq;
using System.Net;
using SnmpSharpNet;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
    public partial class SimulatedSnmpClientFactory
    {
        public ISnmpClient Create(string snmpCommunity, IPAddress address, int port, int timeout, int retryCount)
        {
            return new SimulatedSnmpClient(m_simulatorApplication, snmpCommunity, new IPEndPoint(address, port), timeout, retryCount);
        }
    }

    /// <summary>
    /// Answers requests for simulated devices the way SimulatedHighLevelSnmpClient does: every
    /// requested OID is noSuchInstance (endOfMibView for walks). An address no device owns times
    /// out, as an unreachable agent would.
    /// </summary>
    public class SimulatedSnmpClient : ISnmpClient
    {
        private readonly ISimulatorApplication m_simulatorApplication;
        private readonly string m_snmpCommunity;

        public SimulatedSnmpClient(ISimulatorApplication simulatorApplication, string snmpCommunity, IPEndPoint targetEndpoint, int timeout, int retryCount)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }
            m_simulatorApplication = simulatorApplication;
            m_snmpCommunity = snmpCommunity;
            TargetEndpoint = targetEndpoint;
            Timeout = timeout;
            RetryCount = retryCount;
        }

        public IPEndPoint TargetEndpoint { get; }
        public int Timeout { get; }
        public int RetryCount { get; }

        public SnmpPacket Request(Pdu pdu)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // Only the address is compared; the endpoint's port plays no part, and an unknown
                // address throws TimeoutException at once rather than after Timeout.
                var known = m_simulatorApplication.Topology.Devices.Any(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, TargetEndpoint.Address)));
                if (!known)
                {
                    throw new TimeoutException(string.Format("No response from {0}.", TargetEndpoint));
                }
            }

            // GetNext and GetBulk count as walks; Get, Set and every other type get
            // noSuchInstance.
            var walking = pdu.Type == PduType.GetNext || pdu.Type == PduType.GetBulk;
            // A null community is sent back as an empty one.
            var packet = new SnmpV2Packet { Community = new OctetString(m_snmpCommunity ?? "") };
            packet.Pdu.Type = PduType.Response;
            // The request id is copied so the caller can pair the response with its request.
            packet.Pdu.RequestId = pdu.RequestId;
            foreach (var vb in pdu.VbList)
            {
                // One binding per requested OID, in request order, echoing the OID. A GetBulk is
                // not expanded: two OIDs with MaxRepetitions 10 still give two endOfMibView
                // bindings.
                packet.Pdu.VbList.Add(new Vb(vb.Oid, walking ? (AsnType)new EndOfMibView() : new NoSuchInstance()));
            }
            return packet;
        }

        /// <summary>
        /// Nothing to release; the client holds no socket.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
