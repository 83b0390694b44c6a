/*
 * Clears a network node's operation status text whenever the command runner reports a starting
 * command whose sender is that node. Start subscribes and Dispose unsubscribes.
 */
using System;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Controllers
{
    public class OperationStatusController : IOperationStatusController
    {
        private readonly ICommandRunnerService m_commandRunnerService;

        public OperationStatusController(ICommandRunnerService commandRunnerService)
        {
            if(commandRunnerService == null)
                throw new ArgumentNullException(nameof(commandRunnerService));

            m_commandRunnerService = commandRunnerService;
        }

        public void Start()
        {
            m_commandRunnerService.CommandStartedEvent += OnCommandStarted;
        }

        private void OnCommandStarted(object sender, ICommandBase command)
        {
            // Senders that are not INetworkNode are ignored, and the command argument is not read.
            if(sender is INetworkNode networkNode)
                networkNode.OperationStatus = string.Empty;
        }

        public void Dispose()
        {
            m_commandRunnerService.CommandStartedEvent -= OnCommandStarted;
        }
    }
}
