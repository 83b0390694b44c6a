/*
 * Runs a CLI script on a set of vendor devices. For each device it builds a command from the
 * factory and hands it to the runner service. Depending on the caller's flag, the devices run
 * either all at once or one at a time in spanning-tree post-order. Each device's output, or the
 * message of its failure, is passed to the result callback as soon as that device finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Cli
{
    public class Service : IService
    {
        private readonly ICliScriptCommandFactory m_cliScriptCommandFactory;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly INetworkTraversalOperations m_networkTraversalOperations;

        public Service(ICliScriptCommandFactory cliScriptCommandFactory, ICommandRunnerService commandRunnerService,
            INetworkTraversalOperations networkTraversalOperations)
        {
            if (cliScriptCommandFactory == null)
                throw new ArgumentNullException(nameof(cliScriptCommandFactory));

            if (commandRunnerService == null)
                throw new ArgumentNullException(nameof(commandRunnerService));

            if (networkTraversalOperations == null)
                throw new ArgumentNullException(nameof(networkTraversalOperations));

            m_cliScriptCommandFactory = cliScriptCommandFactory;
            m_commandRunnerService = commandRunnerService;
            m_networkTraversalOperations = networkTraversalOperations;
        }

        /// <summary>
        /// Builds a fresh command for each device, because the factory receives the device as well
        /// as the script.
        /// </summary>
        private Task<string> ExecuteScript(IVendorDeviceNode device, string script)
        {
            var command = m_cliScriptCommandFactory.Create(device, script);
            return m_commandRunnerService.RunCommand(device, command);
        }

        public Task ExecuteScript(INetwork network, IEnumerable<IVendorDeviceNode> devices, string script,
            bool runInTopologyOrder, System.Action<IVendorDeviceNode, string> resultCallback)
        {
            return runInTopologyOrder
                ? ExecuteScriptInSequence(network, devices, script, resultCallback)
                : ExecuteScriptInParallel(devices, script, resultCallback);
        }

        /// <summary>
        /// Devices run one at a time in post-order from the single IDorroZaNode, so the nodes
        /// farthest from it come before the nodes nearer to it.
        /// </summary>
        private async Task ExecuteScriptInSequence(INetwork network, IEnumerable<IVendorDeviceNode> devicesEnum,
            string script, System.Action<IVendorDeviceNode, string> resultCallback)
        {
            // Copying into a set gives fast membership tests and removes duplicates. Requested
            // devices that the traversal never visits are skipped without running.
            var devices = new HashSet<IVendorDeviceNode>(devicesEnum);
            // Single throws if the network holds no IDorroZaNode or more than one, and in that
            // case no script runs.
            var traversal = m_networkTraversalOperations.TraverseSpanningTreePostOrder(network,
            network.Nodes.OfType<IDorroZaNode>().Single());
            foreach (var vendorDevice in traversal
                .OfType<IVendorDeviceNode>()
                .Where(d => devices.Contains(d)))
            {
                // The continuation turns a failed run into a callback message instead of an
                // exception, so one failing device does not stop the loop. A cancelled run has no
                // Exception, so it produces no callback at all.
                await ExecuteScript(vendorDevice, script)
                    .ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                            resultCallback(vendorDevice, t.Result);
                        else if (t.Exception != null)
                            resultCallback(vendorDevice, t.Exception.UnpackSingleAggregatedOrSelf().Message);
                    });
            }
        }

        private Task ExecuteScriptInParallel(IEnumerable<IVendorDeviceNode> devices, string script,
            System.Action<IVendorDeviceNode, string> resultCallback)
        {
            // Select is lazy, so the scripts start only when WhenAll enumerates the sequence. A
            // device that appears twice in the input runs twice.
            var allTasks =
                devices.Select(
                    d => ExecuteScript(d, script).ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                            resultCallback(d, t.Result);
                        else if (t.Exception != null)
                            resultCallback(d, t.Exception.UnpackSingleAggregatedOrSelf().Message);
                    }));
            // The returned task waits on the continuations, so it completes only after every
            // callback has returned.
            return Task.WhenAll(allTasks);
        }
    }
}
