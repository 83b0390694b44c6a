/*
 * A project template: an undirected graph of devices and connections, the DorroZa position and
 * connection, a screenshot as bytes, and reserved IP addresses.
 */
using System.Net;
using Common = DorroZa.Common;
using QuikGraph;
using PhysicalNetwork = DorroZa.Models.PhysicalNetwork;
using ProjectTemplates = DorroZa.Models.ProjectTemplates;

namespace DorroZa.Models.ProjectTemplates
{
    public interface IProjectTemplate
    {
        IDorroZaConnection DorroZaConnection { get; }

        IUndirectedGraph<IDevice, IConnection> Graph { get; }
        IPoint DorroZaPosition { get; }
        byte[] Screenshot { get; }
        IPAddress[] ReservedAddresses { get; }
    }
}
