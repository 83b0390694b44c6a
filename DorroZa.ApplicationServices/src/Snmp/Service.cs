/*
 * Probes a set of device nodes in three concurrent stages: refreshing device details, reading
 * ports for nodes whose ports were all added manually, and reading LLDP connections. Each stage
 * runs commands through the command runner and reports progress in its own third of 0 to 100,
 * counted with one shared counter that is reset before each stage. A device that fails a stage
 * drops out of the later stages. A failure is logged and the work goes on, except a cancellation
 * from the caller's token, which ends the whole refresh. The connections that were found, keyed by
 * updated node, are applied to the network on the UI task scheduler, and then a completion message
 * is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Snmp
{
    public class Service : IService
    {
        /// <summary>
        /// All nine collaborators are required, and a null one throws before any field is set.
        /// </summary>
        public Service(IStatusReporter statusReporter, IUpdateDetailsCommandFactory updateDetailsCommandFactory, IGetPortsCommandFactory getPortsCommandFactory, IGetConnectionCommandFactory getConnectionCommandFactory, IConnectionApplicator connectionApplicator, ILog log, IMessenger messenger, ICommandRunnerService commandRunnerService, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (statusReporter == null)
                throw new ArgumentNullException(nameof(statusReporter));
            if (updateDetailsCommandFactory == null)
                throw new ArgumentNullException(nameof(updateDetailsCommandFactory));
            if (getPortsCommandFactory == null)
                throw new ArgumentNullException(nameof(getPortsCommandFactory));
            if (getConnectionCommandFactory == null)
                throw new ArgumentNullException(nameof(getConnectionCommandFactory));
            if (connectionApplicator == null)
                throw new ArgumentNullException(nameof(connectionApplicator));
            if (log == null)
                throw new ArgumentNullException(nameof(log));
            if (messenger == null)
                throw new ArgumentNullException(nameof(messenger));
            if (commandRunnerService == null)
                throw new ArgumentNullException(nameof(commandRunnerService));
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            m_statusReporter = statusReporter;
            m_updateDetailsCommandFactory = updateDetailsCommandFactory;
            m_getPortsCommandFactory = getPortsCommandFactory;
            m_getConnectionCommandFactory = getConnectionCommandFactory;
            m_connectionApplicator = connectionApplicator;
            m_log = log;
            m_messenger = messenger;
            m_commandRunnerService = commandRunnerService;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public Task Refresh(INetwork network, CancellationToken cancellationToken)
        {
            // A selector that accepts every device node.
            return Refresh(network, node => true, cancellationToken);
        }

        public Task Refresh(INetwork network, Func<IDeviceNode, bool> selector, CancellationToken cancellationToken)
        {
            // Only IDeviceNode nodes are considered, and the Where is lazy, so the selector runs
            // when RefreshAux materialises the selection.
            return Refresh(network, network.Nodes.OfType<IDeviceNode>().Where(selector), cancellationToken);
        }

        /// <summary>
        /// Probes the devices in <paramref name="selection"/> and applies the discovered connections on the network.
        /// </summary>
        /// <param name="network">The <see cref="INetwork"/> that the <paramref name="selection"/> belongs to.</param>
        /// <param name="selection">A collection of <see cref="IDeviceNode"/>s to probe.</param>
        /// <param name="cancellationToken">A token with which to cancel.</param>
        /// <returns>
        /// A task that completes when the probing has finished and the results have been applied.
        /// </returns>
        public Task Refresh(INetwork network, IEnumerable<IDeviceNode> selection, CancellationToken cancellationToken)
        {
            // The continuation runs whatever state RefreshAux ends in (completed, faulted or
            // cancelled), and it runs on the UI scheduler. Connections are applied only after a
            // successful run that found some, and Result is read only after the status check, so a
            // faulted run does not throw here.
            return RefreshAux(selection, cancellationToken)
                .ContinueWith(t =>
                {
                    m_statusReporter.ReportProgress(null);
                    if (t.Status == TaskStatus.RanToCompletion && t.Result.Any())
                    {
                        m_connectionApplicator.ApplyConnectionsOnNetwork(network, t.Result);
                    }
                    // This Ok message is sent after cancellation and failure too, not only after
                    // success.
                    m_messenger.Send(ConnectionScanCompleteMessage.Ok());
                }, m_uiThreadSynchronizer.UITaskScheduler);
        }

        /// <summary>
        /// Returns each surviving updated node mapped to its LLDP connections, and skips devices
        /// flagged with an IP conflict.
        /// </summary>
        private async Task<IDictionary<IDeviceNode, IList<LldpConnectionItem>>> RefreshAux(IEnumerable<IDeviceNode> selection, CancellationToken cancellationToken)
        {
            var completed = 0;
            // The selection is materialised once, so its Length stays fixed for the progress
            // arithmetic.
            var devicesToProbe = selection.Where(n => n.IpConflict == false).ToArray();
            m_statusReporter.ReportProgress(new StatusProgressEvent(0, "Gathering device information..."));
            var updateDetails = devicesToProbe.Select(n => 
            {
                // Reachability is reset before probing, so a stale value does not outlive the new
                // details command.
                n.SNMPReachable = AccessibilityState.Unknown;
                var getDetailsCommand = m_updateDetailsCommandFactory.Create(n, cancellationToken);
                var updateDetailsTask = m_commandRunnerService
                        .RunCommand(n, getDetailsCommand)
                        .ContinueWith(t =>
                        {
                            // Multiplying before dividing keeps integer precision. With 3 devices,
                            // the second completion gives 2*33/3 = 22. Interlocked is used because
                            // continuations of different devices can finish concurrently.
                            var progress = Interlocked.Increment(ref completed) * 33 / devicesToProbe.Length;
                            m_statusReporter.ReportProgress(new StatusProgressEvent(progress, "Gathering device information..."));
                            
                            // A cancelled or failed command must make this continuation fail too,
                            // because the filter after WhenAll only looks at the continuation's
                            // status.
                            if (t.IsCanceled)
                                throw new TaskCanceledException();
                            t.Exception?.UnpackSingleAggregatedOrSelf().Rethrow();
                        }, TaskContinuationOptions.ExecuteSynchronously);

                return new { Device = n, Command = getDetailsCommand, Task = updateDetailsTask };
            }).ToList();

            try
            {
                // Awaiting WhenAll surfaces only the first exception, so only one failure per
                // stage is logged, and it does so only after every task has finished.
                await Task.WhenAll(updateDetails.Select(ud => ud.Task));
            }
            catch (Exception exception)
            {
                // A cancellation aborts the refresh only when the caller's token was cancelled;
                // any other cancellation is just logged.
                if (exception is OperationCanceledException)
                    cancellationToken.ThrowIfCancellationRequested();
                m_log.Error("One UpdateDetailsCommand threw", exception.UnpackSingleAggregatedOrSelf());
            }
            var updatedSelection = new List<DeviceInformation>();
            foreach (var dev in updateDetails.Where(ud => ud.Task.Status == TaskStatus.RanToCompletion))
            {
                // A device whose details command left no Result is dropped. From here on the node
                // returned by the command is used instead of the original node.
                if (dev.Command.Result != null)
                    updatedSelection.Add(new DeviceInformation() { OriginalNode = dev.Device, UpdatedNode = (IDeviceNode)dev.Command.Result.ResultingNode });
            }


            m_statusReporter.ReportProgress(new StatusProgressEvent(33, "Gathering device port information..."));
            // All is true for an empty port list, so a device with no ports is probed for ports as
            // well.
            var devicesToGetPortInfoFrom = updatedSelection.Count(n => n.UpdatedNode.Ports.All(p => p.IsManuallyAdded));
            // Resetting the counter is safe here because WhenAll above has waited for every
            // earlier continuation.
            completed = 0;
            var getPortsTasks = updatedSelection
                .Where(n => n.UpdatedNode.Ports.All(p => p.IsManuallyAdded))
                .Select(n =>
                    new
                    {
                        DeviceInformation = n,
                        UpdatedNode = n.UpdatedNode,
                        Task = m_commandRunnerService
                        .RunCommand(n.UpdatedNode, m_getPortsCommandFactory.Create(n.UpdatedNode, cancellationToken))
                        .ContinueWith(t =>
                        {
                            var progress = Interlocked.Increment(ref completed);
                            // With 4 devices, the first completion gives 33 + 1*33/4 = 41, and the
                            // last gives 66. The divisor is never zero when this runs, because
                            // each continuation belongs to one counted device.
                            var progressInPercent = 33 + (progress * 33 / devicesToGetPortInfoFrom);
                            m_statusReporter.ReportProgress(new StatusProgressEvent(progressInPercent, "Gathering device port information..."));
                            if (t.IsCanceled)
                                throw new TaskCanceledException();
                            t.Exception?.UnpackSingleAggregatedOrSelf().Rethrow();
                        }, TaskContinuationOptions.ExecuteSynchronously)
                    })
                .ToList();

            try
            {
                await Task.WhenAll(getPortsTasks.Select(ud => ud.Task));
            }
            catch (Exception exception)
            {
                if (exception is OperationCanceledException)
                    cancellationToken.ThrowIfCancellationRequested();
                m_log.Error("One GetPortsCommand threw", exception.UnpackSingleAggregatedOrSelf());
            }
            // Only devices that failed the port stage are removed; devices that skipped the port
            // stage stay in the selection.
            foreach (var gp in getPortsTasks)
            {
                if (gp.Task.Status != TaskStatus.RanToCompletion)
                {
                    // Remove matches by reference, because DeviceInformation does not override
                    // Equals.
                    updatedSelection.Remove(gp.DeviceInformation);
                }
            }


            m_statusReporter.ReportProgress(new StatusProgressEvent(67, "Gathering device connection information..."));

            completed = 0;
            var getConnectionTasks = updatedSelection
                .Select(n => new
                {
                    UpdatedNode = n.UpdatedNode,
                    Task = m_commandRunnerService
                            .RunCommand(n.UpdatedNode, m_getConnectionCommandFactory.Create(n.UpdatedNode, cancellationToken))
                            .ContinueWith(t =>
                            {
                                var progress = Interlocked.Increment(ref completed);
                                // updatedSelection is no longer modified at this point, so Count
                                // is stable. With 2 devices the progress steps are 83 and then
                                // 100.
                                var progressInPercent = 67 + (progress * 33 / updatedSelection.Count);
                                m_statusReporter.ReportProgress(new StatusProgressEvent(progressInPercent, "Gathering device connection information..."));
                                if (t.IsCanceled)
                                    throw new TaskCanceledException();
                                t.Exception?.UnpackSingleAggregatedOrSelf().Rethrow();
                                // The connection list becomes the continuation's result, and it is
                                // read back when the dictionary is built.
                                return t.Result;
                            }, TaskContinuationOptions.ExecuteSynchronously)
                })
                .ToList();

            try
            {
                await Task.WhenAll(getConnectionTasks.Select(ud => ud.Task));
            }
            catch (Exception exception)
            {
                if (exception is OperationCanceledException)
                    cancellationToken.ThrowIfCancellationRequested();
                m_log.Error("One GetConnection threw", exception.UnpackSingleAggregatedOrSelf());
            }
            var dict = new Dictionary<IDeviceNode, IList<LldpConnectionItem>>();
            foreach (var gn in getConnectionTasks.Where(g => (g.Task.Status == TaskStatus.RanToCompletion)))
            {
                // If two devices end up with the same updated node, only the first one's
                // connections are kept, which avoids the exception that a duplicate Add would
                // throw.
                if (!dict.ContainsKey(gn.UpdatedNode))
                    dict.Add(gn.UpdatedNode, gn.Task.Result);
            }
            return dict;
        }

        /// <summary>
        /// These collaborators are injected and assigned once in the constructor.
        /// </summary>
        private readonly IStatusReporter m_statusReporter;
        private readonly IUpdateDetailsCommandFactory m_updateDetailsCommandFactory;
        private readonly IGetPortsCommandFactory m_getPortsCommandFactory;
        private readonly IGetConnectionCommandFactory m_getConnectionCommandFactory;
        private readonly IConnectionApplicator m_connectionApplicator;
        private readonly ILog m_log;
        private readonly IMessenger m_messenger;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        /// <summary>
        /// Pairs a node from the caller's selection with the node that its details command
        /// returned; the later stages use the returned node.
        /// </summary>
        class DeviceInformation
        {
            public IDeviceNode OriginalNode { get; set; }
            public IDeviceNode UpdatedNode { get; set; }
        }
    }
}
