/*
 * Sends SNMPv2c requests to one agent using its read community. The constructor checks its
 * arguments, then builds a UdpTarget from the endpoint, timeout and retry count, and agent
 * parameters from the community. Request reuses both for every PDU and returns the reply packet.
 * Dispose releases the UdpTarget, and Request must not be called after that.
 */
using System;
using System.Net;
using SnmpSharpNet;

namespace DorroZa.Services
{
    public class SnmpClient : ISnmpClient
    {
        private readonly UdpTarget m_udpTarget;
        private readonly AgentParameters m_agentParameters;

        public SnmpClient(string readCommunity, IPEndPoint targetEndpoint, int timeout, int retryCount)
        {
            if (readCommunity == null)
            {
                throw new ArgumentNullException(nameof(readCommunity));
            }
            if (targetEndpoint == null)
            {
                throw new ArgumentNullException(nameof(targetEndpoint));
            }

            ReadCommunity = readCommunity;
            TargetEndpoint = targetEndpoint;
            Timeout = timeout;
            RetryCount = retryCount;

            m_udpTarget = new UdpTarget(TargetEndpoint.Address, TargetEndpoint.Port, Timeout, RetryCount);
            m_agentParameters = new AgentParameters(new OctetString(ReadCommunity));
            // Every request from this client goes out as SNMPv2c with the community set above.
            m_agentParameters.Version = SnmpVersion.Ver2;
        }

        public IPEndPoint TargetEndpoint { get; }
        public int Timeout { get; }
        public int RetryCount { get; }
        public string ReadCommunity { get; }

        public SnmpPacket Request(Pdu pdu)
        {
            return m_udpTarget.Request(pdu, m_agentParameters);
        }

        public void Dispose()
        {
            m_udpTarget.Dispose();
        }
    }
}
