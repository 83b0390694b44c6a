/*
 * Runs the whole template application on a thread-pool task. Discovery builds a project, matching
 * compares it with the template, and a mismatch aborts with an exception. Otherwise node positions
 * are copied from the template, the actuator applies changes, and the remaining cabling
 * instructions are gathered. All steps share the same project, match result, callback and
 * cancellation token, and they run strictly in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder
{
    public class Service : IService
    {
        private readonly IPreparationService m_preparationService;
        private readonly IMatchingService m_matchingService;
        private readonly IActuatorService m_actuatorService;
        private readonly IInstructionService m_instructionService;
        private readonly ILog m_log;

        public Service(IPreparationService preparationService, IMatchingService matchingService, IActuatorService actuatorService, IInstructionService instructionService, ILog log)
        {
            if (preparationService == null)
            {
                throw new ArgumentNullException(nameof(preparationService));
            }
            if (matchingService == null)
            {
                throw new ArgumentNullException(nameof(matchingService));
            }
            if (actuatorService == null)
            {
                throw new ArgumentNullException(nameof(actuatorService));
            }
            if (instructionService == null)
            {
                throw new ArgumentNullException(nameof(instructionService));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }
            m_preparationService = preparationService;
            m_matchingService = matchingService;
            m_actuatorService = actuatorService;
            m_instructionService = instructionService;
            m_log = log;
        }

        /// <summary>
        /// Failures, including the mismatch exception, surface as a faulted task. The token given
        /// to Task.Run only keeps the task from starting; Prepare and Apply receive it for
        /// cancellation after that.
        /// </summary>
        public Task<Result> ApplyAsync(string snmpReadCommunity, INetworkAdapter networkAdapter, IProjectTemplate projectTemplate, Action<string> statusCallback, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var project = m_preparationService.Prepare(snmpReadCommunity, projectTemplate, networkAdapter, projectTemplate.Graph.Vertices.Count(), statusCallback, cancellationToken);
                var matchResult = m_matchingService.Matches(project, projectTemplate);

                if (!matchResult.IsSuccess)
                {
                    m_log.Error("Aborting due to topology mismatch");
                    throw new InvalidOperationException("The discovered network topology does not match the project template.\r\nDevices and ports must be connect exactly as the source network.");
                }

                ((INetworkNode)project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single()).Position = matchResult.DorroZaPosition;

                // Positions are written into the project before Apply runs and before the project
                // is returned, so the returned project carries the template layout.
                UpdatePositions(matchResult.MatchedDeviceTemplates);
                m_actuatorService.Apply(networkAdapter, project, matchResult, statusCallback, snmpReadCommunity, cancellationToken);
                
                // ToList runs the lazy Gather here, inside the task and after Apply, so the
                // instructions reflect the project as Apply left it.
                return new Result
                {
                    Project = project,
                    MatchResult = matchResult,
                    FinalOperatorInstructions = m_instructionService.Gather(project, matchResult).ToList()
                };
            }, cancellationToken);
        }

        /// <summary>
        /// Each matched node takes its template device's X and Y as a new Point; nodes outside the
        /// match keep their positions.
        /// </summary>
        private void UpdatePositions(IDictionary<IDeviceNode, IDevice> templateDevices)
        {
            foreach (var deviceTemplate in templateDevices)
            {
                var device = deviceTemplate.Key;
                device.Position = new System.Windows.Point(deviceTemplate.Value.Position.X, deviceTemplate.Value.Position.Y);
            }
        }
    }

    /// <summary>
    /// Bundles the prepared project, its match result and the cabling instructions still left for
    /// the operator.
    /// </summary>
    public class Result
    {
        public IList<InstructionItem> FinalOperatorInstructions { get; set; }
        public IProject Project { get; set; }
        public MatchResult MatchResult{ get; set; }
    }
}
