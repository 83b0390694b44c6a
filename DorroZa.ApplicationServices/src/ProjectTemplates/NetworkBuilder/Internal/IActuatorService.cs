/*
 * Declares a synchronous step that applies a template match result for a project through a network
 * adapter, with a status callback, an SNMP read community and a cancellation token.
 */
using System;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public interface IActuatorService
    {
        void Apply(
            INetworkAdapter networkAdapter,
            IProject project,
            MatchResult matchResult,
            Action<string> statusCallback,
            string snmpReadCommunity,
            System.Threading.CancellationToken cancellationToken);
    }
}
