/*
 * Produces cabling instructions for template connections that the discovered network lacks. Gather
 * walks each matched pair of discovered node and template device, and HasConnection tests every
 * template connection against that node's aggregate port connections. Each missing link becomes
 * one formatted sentence. Gather is a lazy iterator, so nothing runs until it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using IConnection = DorroZa.Models.ProjectTemplates.IConnection;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public class InstructionService : IInstructionService
    {
        public IEnumerable<InstructionItem> Gather(IProject project, MatchResult matchResult)
        {
            foreach (var matchedNodes in matchResult.MatchedDeviceTemplates)
            {
                var deviceTemplate = matchedNodes.Value;
                var modelDevice = matchedNodes.Key;
                foreach (var templateConnection in deviceTemplate.Connections)
                {
                    if (!HasConnection(modelDevice.Connections.OfType<IAggregatePortConnection>(), templateConnection))
                    {
                        yield return new InstructionItem(FormatInstruction(templateConnection));
                    }
                }
            }
        }

        /// <summary>
        /// A template connection counts as present when any port connection in any aggregate has
        /// the same two port names, in either direction; an empty sequence gives false.
        /// VerificationService reuses this test.
        /// </summary>
        internal static bool HasConnection(IEnumerable<IAggregatePortConnection> connections, IConnection templateConnection)
        {
            return connections.SelectMany(c => c.PortConnections).Any(p => (Equals(p.SourcePort.Name, templateConnection.SourcePort)
                                                                            && Equals(p.TargetPort.Name, templateConnection.TargetPort))
                                                                            || (Equals(p.TargetPort.Name, templateConnection.SourcePort)
                                                                                && Equals(p.SourcePort.Name, templateConnection.TargetPort)));
        }

        private string FormatInstruction(IConnection templateConnection)
        {
            // The location is appended with an @ only when it is set: port 1 on sw1@rack2 (M1), or
            // port 1 on sw1 (M1) when there is no location.
            var sourceLocation = !string.IsNullOrEmpty(templateConnection.Source.Description.Location) ? $"@{templateConnection.Source.Description.Location}" : "";
            var targetLocation = !string.IsNullOrEmpty(templateConnection.Target.Description.Location) ? $"@{templateConnection.Target.Description.Location}" : "";
            return $"Connect the cable between port {templateConnection.SourcePort} on {templateConnection.Source.Description.Hostname}{sourceLocation} ({templateConnection.Source.Description.Model}) and " +
                   $"port {templateConnection.TargetPort} on {templateConnection.Target.Description.Hostname}{targetLocation} ({templateConnection.Target.Description.Model})";
        }
    }
}
