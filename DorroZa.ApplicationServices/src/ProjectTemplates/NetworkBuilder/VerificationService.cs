/*
 * Checks after recabling whether the network now matches the template. It waits two minutes, then
 * queries each vendor device's connections with the read community string. It writes those
 * connections into the project's physical network and tests every template connection of every
 * matched device with InstructionService.HasConnection. The outcome is reported as a status
 * string, not as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder
{
    public class VerificationService : IVerificationService
    {
        private readonly IConnectionApplicator m_connectionApplicator;
        private readonly IDeviceQuery m_deviceQuery;
        private readonly IThreadControl m_threadControl;

        public VerificationService(IConnectionApplicator connectionApplicator, IDeviceQuery deviceQuery, IThreadControl threadControl)
        {
            if (connectionApplicator == null)
            {
                throw new ArgumentNullException(nameof(connectionApplicator));
            }
            if (deviceQuery == null)
            {
                throw new ArgumentNullException(nameof(deviceQuery));
            }
            if (threadControl == null)
            {
                throw new ArgumentNullException(nameof(threadControl));
            }
            m_connectionApplicator = connectionApplicator;
            m_deviceQuery = deviceQuery;
            m_threadControl = threadControl;
        }

        public Task<string> VerifyAsync(IProject project, MatchResult matchResult, string snmpReadCommunity, Action<string> statusCallback, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                statusCallback("Waiting for LLDP device databases to refresh...");
                m_threadControl.Sleep(TimeSpan.FromMinutes(2), cancellationToken);
                statusCallback("Scanning connections...");
                var connections = ScanConnections(project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>(), snmpReadCommunity, cancellationToken);
                // ScanConnections is lazy, so ToDictionary creates each query task and blocks on
                // its Result before creating the next, and the queries run one at a time. A failed
                // query throws an AggregateException here. Each item list is converted to model
                // items with ToModel.
                m_connectionApplicator.ApplyConnectionsOnNetwork(project.PhysicalNetwork, connections.ToDictionary(ci => (IDeviceNode)ci.Result.Key, ci => (IList<DorroZa.Models.PhysicalNetwork.LldpConnectionItem>)ci.Result.Value.Select(c => c.ToModel()).ToList()));
                // The first matched device missing any template connection ends the loop with the
                // warning; an empty map yields Success.
                foreach (var matchResultMatchedDeviceTemplate in matchResult.MatchedDeviceTemplates)
                {
                    var templateDevice = matchResultMatchedDeviceTemplate.Value;
                    var modelDevice = matchResultMatchedDeviceTemplate.Key;
                    if (templateDevice.Connections.Any(templateConnection => !InstructionService.HasConnection(modelDevice.Connections.OfType<IAggregatePortConnection>(), templateConnection)))
                    {
                        return "WARNING: Not all cables were reattached. Please manually verify.";
                    }
                }
                return "Success";
            }, cancellationToken);
        }

        /// <summary>
        /// Each device is queried at its own IP address, and a device's task starts only when the
        /// returned sequence is enumerated.
        /// </summary>
        private IEnumerable<Task<KeyValuePair<IVendorDeviceNode, IList<DorroZa.Services.LldpConnectionItem>>>> ScanConnections(IEnumerable<IVendorDeviceNode> devices, string snmpReadCommunity, CancellationToken cancellationToken)
        {
            return devices.Select(device => Task.Run(
                         () => new KeyValuePair<IVendorDeviceNode, IList<DorroZa.Services.LldpConnectionItem>>(device, m_deviceQuery.GetConnections(snmpReadCommunity, device.IPAddress, cancellationToken)),
                         cancellationToken));
        }
    }
}
