/*
 * Walks the discovered network and the template side by side, depth-first. It starts from the node
 * at the far end of the DorroZa node's connection and from the template's DorroZa-attached device.
 * Each visited node must have the same model string as its template device. Each of its port
 * connections must correspond, by both port names, to one template connection, whose far end
 * becomes the template for the neighbouring node. The visited set and the result map are shared
 * across the whole recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    /// <summary>
    /// Checks the discovered topology against the template by walking both graphs from the DorroZa
    /// node's single connection.
    /// </summary>
    public class MatchingService : IMatchingService
    {
        private readonly ILog m_log;

        public MatchingService(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            m_log = log;
        }

        public MatchResult Matches(IProject project, IProjectTemplate projectTemplate)
        {
            // Single() throws unless there is exactly one DorroZa node with exactly one
            // connection.
            var modelDorroZaConnection = project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single().Connections.Single();
            var templateDorroZaConnection = projectTemplate.DorroZaConnection;
            var templateDorroZaModel = templateDorroZaConnection.Device;
            var matchedNodes = new Dictionary<IDeviceNode, IDevice>();
            // The map is filled in place and returned even when matching fails, so a failed result
            // can hold a partial map.
            return new MatchResult(Matches(modelDorroZaConnection.Target, templateDorroZaModel, matchedNodes), matchedNodes, 
                                   new System.Windows.Point(projectTemplate.DorroZaPosition.X, projectTemplate.DorroZaPosition.Y));
        }

        private bool Matches(IDeviceNode deviceModel, IDevice deviceTemplate, IDictionary<IDeviceNode, IDevice> matchedDeviceTemplates)
        {
            return Matches(deviceModel, deviceTemplate, new HashSet<IDeviceNode>(), matchedDeviceTemplates);
        }

        private bool Matches(IDeviceNode deviceModel, IDevice deviceTemplate, ISet<IDeviceNode> visitedNodes, IDictionary<IDeviceNode, IDevice> matchedDeviceTemplates)
        {
            // A node seen before returns true at once, which ends cycles; it is not compared again
            // with the template it was reached through this time.
            if (visitedNodes.Contains(deviceModel))
            {
                return true;
            }
            if (!IsInstanceOf(deviceModel, deviceTemplate))
            {
                m_log.Error($"Expected device model to be {deviceTemplate.Description.Model}, but was {deviceModel.Model}");
                return false;
            }
            
            // The node is marked and mapped before recursing, so a path that loops back here stops
            // at the check above.
            visitedNodes.Add(deviceModel);
            matchedDeviceTemplates[deviceModel] = deviceTemplate;
            foreach (var connection in deviceModel.Connections.OfType<IAggregatePortConnection>())
            {
                // Aggregate connections have a direction, and isTopDown picks this node's end so
                // that the near port and the far neighbour are read from the right sides.
                var isTopDown = deviceModel == connection.Source;
                var newPhysicalModel = isTopDown ? connection.Target : connection.Source;
                foreach (var portConnection in connection.PortConnections)
                {
                    var portModel = isTopDown ? portConnection.SourcePort : portConnection.TargetPort;
                    var neighborPortModel = portConnection.OtherPort(portModel);
                    // Template connections carry port names as strings, and either orientation is
                    // accepted; SingleOrDefault throws if two template connections fit.
                    var matchingPortConnectionTemplate = deviceTemplate.Connections
                                                                  .SingleOrDefault(c => (c.Source == deviceTemplate && Equals(c.TargetPort, neighborPortModel.Name)) &&
                                                                                   Equals(c.SourcePort, portModel.Name)
                                                                                   || (c.Target == deviceTemplate && Equals(c.SourcePort, neighborPortModel.Name)) &&
                                                                                   Equals(c.TargetPort, portModel.Name));
                    if (matchingPortConnectionTemplate == null)
                    {
                        m_log.Error($"Found connection {deviceModel.ChassisId}: {portModel.Name}, but is not in the template");
                        return false;
                    }
                    var newDeviceTemplate = matchingPortConnectionTemplate.Source == deviceTemplate ? matchingPortConnectionTemplate.Target : matchingPortConnectionTemplate.Source;
                    // Only connections present in the discovered network are checked. Template
                    // connections missing there don't fail the match; they later become cabling
                    // instructions.
                    if (!Matches(newPhysicalModel, newDeviceTemplate, visitedNodes, matchedDeviceTemplates))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool IsInstanceOf(IDeviceNode deviceModel, IDevice deviceTemplate)
        {
            return deviceModel.Model == deviceTemplate.Description.Model;
        }
    }
}
