/*
 * Declares applying a project template through a network adapter with an SNMP read community. It
 * reports progress text through a callback, can be cancelled and returns a Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder
{
    public interface IService
    {
        Task<Result> ApplyAsync(
            string snmpReadCommunity,
            INetworkAdapter networkAdapter,
            IProjectTemplate projectTemplate,
            Action<string> statusCallback,
            CancellationToken cancellationToken);
    }
}
