/*
 * Declares preparing a project from a template through a network adapter, given an SNMP read
 * community and the expected number of devices. It reports status text, can be cancelled and
 * returns the resulting project.
 */
using System;
using System.Threading;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public interface IPreparationService
    {
        IProject Prepare(
            string snmpReadCommunity,
            IProjectTemplate template,
            INetworkAdapter networkAdapter,
            int numberOfExpectedDevices,
            Action<string> statusCallback,
            CancellationToken cancellationToken);
    }
}
