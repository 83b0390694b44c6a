/*
 * Upgrades firmware on a set of devices, either all at once or one at a time, inside the
 * network-wide task runner. Either the runner's token or the caller's token can cancel a run. Both
 * paths may first back up every device, then fetch a missing architecture for vendor devices, then
 * run per-device upgrade commands that share one optimizer context, retrying failed devices after
 * a wait. Each successful upgrade schedules a details refresh some time later. The sequential path
 * orders devices so that children in the spanning tree rooted at the DorroZa node come before
 * their parents.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Commands;
using DorroZa.Commands.TaldeVik;
using DorroZa.Services;
using DorroZa.Services.Scheduling;
using DorroZa.Models.PhysicalNetwork;
using FirmwareOptimizer = DorroZa.Services.TaldeVik.FirmwareOptimizer;
using ICommand = DorroZa.Common.ICommand;
using Talrono = DorroZa.Commands.Talrono;

namespace DorroZa.ApplicationServices.FirmwareUpgrade
{
    public class Service : IService
    {
        readonly IFirmwareUpgradeViaFtpCommandFactory m_taldevikFirmwareUpgradeViaFtpCommandFactory;
        readonly IFirmwareUpgradeViaHttpCommandFactory m_taldevikFirmwareUpgradeViaHttpCommandFactory;
        readonly Talrono.IFirmwareUpgradeViaHttpCommandFactory m_talronoFirmwareUpgradeViaHttpCommandFactory;
        readonly ICommandRunnerService m_commandRunnerService;
        readonly IStatusReporter m_statusReporter;
        readonly ILog m_log;
        readonly IUpdateArchitectureCommandFactory m_updateArchitectureCommandFactory;
        readonly FirmwareOptimizer.IService m_firmwareOptimizer;
        readonly INetworkTraversalOperations m_networkTraversalOperations;
        readonly IEngine m_schedulingEngine;
        readonly ITimeProvider m_timeProvider;
        readonly IUpdateDetailsCommandFactory m_updateDetailsCommandFactory;
        readonly IBackupCommandFactory m_backupCommandFactory;
        readonly INetworkWideTaskRunner m_networkWideTaskRunner;
        readonly IVendor m_vendor;

        /// <summary>
        /// Every dependency is required, and a null argument throws before any field is assigned.
        /// </summary>
        public Service(IFirmwareUpgradeViaFtpCommandFactory taldevikFirmwareUpgradeViaFtpCommandFactory,
            IFirmwareUpgradeViaHttpCommandFactory taldevikFirmwareUpgradeViaHttpCommandFactory,
            Talrono.IFirmwareUpgradeViaHttpCommandFactory talronoFirmwareUpgradeViaHttpCommandFactory,
            ICommandRunnerService commandRunnerService,
            IStatusReporter statusReporter, ILog log,
            IUpdateArchitectureCommandFactory updateArchitectureCommandFactory,
            FirmwareOptimizer.IService firmwareOptimizer,
            INetworkTraversalOperations networkTraversalOperations,
            IEngine schedulingEngine,
            ITimeProvider timeProvider,
            IUpdateDetailsCommandFactory updateDetailsCommandFactory,
            IBackupCommandFactory backupCommandFactory,
            IVendor vendor,
            INetworkWideTaskRunner networkWideTaskRunner)
        {
            if (taldevikFirmwareUpgradeViaFtpCommandFactory == null) throw new ArgumentNullException(nameof(taldevikFirmwareUpgradeViaFtpCommandFactory));
            if (taldevikFirmwareUpgradeViaHttpCommandFactory == null) throw new ArgumentNullException(nameof(taldevikFirmwareUpgradeViaHttpCommandFactory));
            if (talronoFirmwareUpgradeViaHttpCommandFactory == null) throw new ArgumentNullException(nameof(talronoFirmwareUpgradeViaHttpCommandFactory));
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));
            if (statusReporter == null) throw new ArgumentNullException(nameof(statusReporter));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (updateArchitectureCommandFactory == null) throw new ArgumentNullException(nameof(updateArchitectureCommandFactory));
            if (firmwareOptimizer == null) throw new ArgumentNullException(nameof(firmwareOptimizer));
            if (networkTraversalOperations == null) throw new ArgumentNullException(nameof(networkTraversalOperations));
            if (schedulingEngine == null) throw new ArgumentNullException(nameof(schedulingEngine));
            if (timeProvider == null) throw new ArgumentNullException(nameof(timeProvider));
            if (updateDetailsCommandFactory == null) throw new ArgumentNullException(nameof(updateDetailsCommandFactory));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (backupCommandFactory == null) throw new ArgumentNullException(nameof(backupCommandFactory));
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (networkWideTaskRunner == null) throw new ArgumentNullException(nameof(networkWideTaskRunner));

            m_taldevikFirmwareUpgradeViaFtpCommandFactory = taldevikFirmwareUpgradeViaFtpCommandFactory;
            m_taldevikFirmwareUpgradeViaHttpCommandFactory = taldevikFirmwareUpgradeViaHttpCommandFactory;
            m_talronoFirmwareUpgradeViaHttpCommandFactory = talronoFirmwareUpgradeViaHttpCommandFactory;
            m_commandRunnerService = commandRunnerService;
            m_statusReporter = statusReporter;
            m_log = log;
            m_updateArchitectureCommandFactory = updateArchitectureCommandFactory;
            m_firmwareOptimizer = firmwareOptimizer;
            m_networkTraversalOperations = networkTraversalOperations;
            m_schedulingEngine = schedulingEngine;
            m_timeProvider = timeProvider;
            m_updateDetailsCommandFactory = updateDetailsCommandFactory;
            m_vendor = vendor;
            m_backupCommandFactory = backupCommandFactory;
            m_vendor = vendor;
            m_networkWideTaskRunner = networkWideTaskRunner;
        }

        public Task UpgradeParallel(FirmwareFile firmwareFile, bool secondary, string server,
            IEnumerable<IKnownDeviceNode> nodesEnum,
            bool upload, bool autoBackup,
            int retryCount, TimeSpan networkStabilizationTime,
            CancellationToken cancellationToken)
        {
            // ToArray takes the nodes at call time, so later changes to the caller's sequence do
            // not affect the run, which may start later.
            var nodes = nodesEnum.ToArray();
            return m_networkWideTaskRunner.Run(globalCancelllationToken =>
            {
                // Linking the tokens lets either the runner-wide token or the caller's own token
                // cancel the upgrade.
                var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(globalCancelllationToken, cancellationToken);
                return UpgradeParallelAux(firmwareFile, secondary, server, nodes, upload, autoBackup, retryCount, networkStabilizationTime, linkedTokenSource.Token);
            });
        }

        public Task UpgradeSequentially(INetwork network, FirmwareFile firmwareFile, bool secondary, string server,
            IEnumerable<IKnownDeviceNode> nodesEnum,
            bool upload, bool autoBackup,
            int retryCount, TimeSpan networkStabilizationTime,
            CancellationToken cancellationToken)
        {
            // The Queue constructor enumerates the OrderSequence iterator at once. Ordering,
            // including the Single lookup of the DorroZa node, therefore runs and can throw here
            // at call time, before the runner is asked to start anything.
            var nodes = new Queue<IKnownDeviceNode>(OrderSequence(network, nodesEnum));
            return m_networkWideTaskRunner.Run(
                globalCancelllationToken =>
                {
                    var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(globalCancelllationToken, cancellationToken);
                    return UpgradeSequentiallyAux(firmwareFile, secondary, server, nodes, upload, autoBackup, retryCount, networkStabilizationTime, linkedTokenSource.Token);
                });
        }

        /// <summary>
        /// Works in rounds. Each round starts an upgrade on every remaining device at once and
        /// drops those that succeed, for at most retryCount + 1 rounds. With retryCount 2, attempt
        /// takes the values 0, 1 and 2, giving three rounds. Devices still left after the last
        /// round keep whatever status the failed command left, and no exception is raised for them.
        /// </summary>
        async Task UpgradeParallelAux(FirmwareFile firmwareFile, bool secondary, string server,
            IList<IKnownDeviceNode> nodes,
            bool upload,
            bool autoBackup,
            int retryCount,
            TimeSpan networkStabilizationTime,
            CancellationToken cancellationToken)
        {
            m_statusReporter.ReportProgress(new StatusProgressEvent("Upgrading devices in parallel..."));

            // A copy, so successes can be removed without touching the caller's list. On
            // cancellation it also names the devices to mark as aborted.
            var remainingDevices = new HashSet<IKnownDeviceNode>(nodes);
            try
            {
                // A failed backup or architecture check faults these awaits and ends the run
                // before any device is upgraded. Only cancellation is caught below, so other
                // failures leave device statuses unchanged.
                if (autoBackup)
                    await Backup(nodes, cancellationToken);
                await RunArchitectureChecks(nodes, cancellationToken);

                // A concurrent bag, because the continuations that add to it can run on several
                // threads at the same time.
                var completed = new ConcurrentBag<IKnownDeviceNode>();
                var attempt = 0;
                using (var upgradeContext = m_firmwareOptimizer.CreateContext())
                {
                    while (remainingDevices.Any() && attempt <= retryCount)
                    {
                        // The continuation records successes only. A faulted upgrade still leaves
                        // the continuation completed, so one device failing does not fault
                        // WhenAll. If the token is cancelled, pending continuations are cancelled
                        // instead, WhenAll throws, and control reaches the catch below.
                        await Task.WhenAll(remainingDevices.Select(n =>
                                UpgradeOneDeviceNow(n, firmwareFile, secondary, server, upload, upgradeContext, cancellationToken)
                                    .ContinueWith(t =>
                                    {
                                        if (t.Status == TaskStatus.RanToCompletion)
                                            completed.Add(n);
                                    }, cancellationToken)));
                        // The bag keeps earlier successes, so they are removed again each round.
                        // Removing an item a HashSet no longer holds does nothing.
                        foreach (var d in completed)
                            remainingDevices.Remove(d);
                        if (++attempt == retryCount && remainingDevices.Any())
                        {
                            foreach (var n in remainingDevices)
                                n.OperationStatus = $"Upgrade failed, waiting {networkStabilizationTime:g} before another attempt";
                            await Task.Delay(networkStabilizationTime, cancellationToken);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                foreach (var d in remainingDevices)
                    d.OperationStatus = "Upgrade aborted.";
                throw;
            }
            finally
            {
                // Null clears the progress display whether the run succeeded, failed or was
                // cancelled.
                m_statusReporter.ReportProgress(null);
            }
        }

        /// <summary>
        /// Takes devices off the queue one by one in order, giving each up to retryCount + 1
        /// attempts with a wait between failed attempts. A device that fails every attempt is
        /// logged, and the next device is dequeued. Only cancellation, or a failed backup or
        /// architecture check, stops the run early.
        /// </summary>
        async Task UpgradeSequentiallyAux(FirmwareFile firmwareFile, bool secondary, string server, Queue<IKnownDeviceNode> nodes,
            bool upload,
            bool autoBackup,
            int retryCount,
            TimeSpan networkStabilizationTime,
            CancellationToken cancellationToken)
        {
            m_statusReporter.ReportProgress(new StatusProgressEvent("Upgrading devices in sequence..."));

            // Set on the first upgrade attempt. The outer catch rewrites statuses only after that
            // point, so a failed backup or architecture check leaves the statuses those steps set.
            var upgradeBegun = false;
            try
            {
                if (autoBackup)
                    await Backup(nodes, cancellationToken);
                await RunArchitectureChecks(nodes, cancellationToken);

                foreach (var n in nodes)
                    n.OperationStatus = "Queued for firmware upgrade...";

                using (var upgradeContext = m_firmwareOptimizer.CreateContext())
                {
                    var totalCount = nodes.Count;
                    while (nodes.Any())
                    {
                        // Computed before dequeuing, so it counts the finished devices. With 4
                        // devices it reads 0, then 25, 50 and 75 as the queue shrinks to 3, 2 and
                        // 1; integer division gives 100 - 300/4 = 25.
                        var percentComplete = 100 - 100 * nodes.Count / totalCount;
                        var deviceToUpgrade = nodes.Dequeue();
                        bool upgradeSuccessful = false;
                        // With retryCount 2, i takes the values 0, 1 and 2, giving three attempts.
                        // The loop also stops at the first success.
                        for (var i = 0; i < retryCount + 1 && !upgradeSuccessful; i++)
                        {
                            m_statusReporter.ReportProgress(new StatusProgressEvent(percentComplete, "Upgrading devices in sequence..."));
                            try
                            {
                                upgradeBegun = true;
                                await UpgradeOneDeviceNow(deviceToUpgrade, firmwareFile, secondary, server, upload, upgradeContext, cancellationToken);
                                upgradeSuccessful = true;
                            }
                            catch (OperationCanceledException)
                            {
                                deviceToUpgrade.OperationStatus = "Upgrade aborted.";
                                throw;
                            }
                            catch (Exception e)
                            {
                                // The failure is logged rather than rethrown, so the next attempt
                                // or the next device can go ahead.
                                m_log.Error("Upgrade one device failed", e.UnpackSingleAggregatedOrSelf());
                                // There is no wait after the last attempt, so the next device
                                // starts at once.
                                if (i < retryCount)
                                {
                                    deviceToUpgrade.OperationStatus = $"Upgrade failed, waiting {networkStabilizationTime:g} before another attempt";
                                    // Cancellation during the wait marks this device aborted
                                    // before rethrowing. It then leaves this catch block and
                                    // reaches the outer handler.
                                    try
                                    {
                                        await Task.Delay(networkStabilizationTime, cancellationToken);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        deviceToUpgrade.OperationStatus = "Upgrade aborted.";
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only devices still in the queue are touched here. The device being upgraded was
                // already dequeued and is marked by the inner handlers. On cancellation the queued
                // devices are marked aborted; any other error clears their queued message.
                foreach (var d in nodes)
                {
                    if (upgradeBegun)
                        d.OperationStatus = e is OperationCanceledException ? "Upgrade aborted." : "";
                }
                throw;
            }
            finally
            {
                m_statusReporter.ReportProgress(null);
            }
        }

        /// <summary>
        /// Backs up all devices at once. A command that reports false faults its continuation with
        /// an ApplicationException. If the command itself faulted, reading Result throws inside the
        /// continuation instead. Either way, WhenAll faults.
        /// </summary>
        private Task Backup(IEnumerable<IKnownDeviceNode> devices, CancellationToken cancellationToken)
        {
            return Task.WhenAll(devices.Select(d => m_commandRunnerService.RunCommand(d, m_backupCommandFactory.Create(d, cancellationToken))
                .ContinueWith(t =>
                {
                    if (!t.Result)
                        throw new ApplicationException("Failed to back up device.");
                }, cancellationToken)));
        }

        /// <summary>
        /// Vendor devices get an HTTP upload when upload is true, or an FTP transfer from the given
        /// server otherwise. Any other device gets the Talrono HTTP command, which takes neither
        /// server nor secondary.
        /// </summary>
        ICommand ConstructBackupCommand(IKnownDeviceNode device, FirmwareFile firmwareFile, bool secondary, string server, bool upload, IDisposable upgradeContext, CancellationToken cancellationToken)
        {
            if (m_vendor.Devices.IsVendorDevice(device.Model))
            {
                return upload
                    ? m_taldevikFirmwareUpgradeViaHttpCommandFactory.Create(device, firmwareFile, secondary, cancellationToken, upgradeContext)
                    : m_taldevikFirmwareUpgradeViaFtpCommandFactory.Create(device, firmwareFile, secondary, server, cancellationToken);
            }

            return m_talronoFirmwareUpgradeViaHttpCommandFactory.Create(device, firmwareFile, cancellationToken);
        }

        Task UpgradeOneDeviceNow(
            IKnownDeviceNode device,
            FirmwareFile firmwareFile,
            bool secondary,
            string server,
            bool upload,
            IDisposable upgradeContext,
            CancellationToken cancellationToken)
        {
            // On success, schedules a one-shot details refresh after the wait from
            // EvaluateWaitTime. For example, a device that is not a vendor device without an
            // Ethernet port is refreshed one minute after now.
            return m_commandRunnerService.RunCommand(device, ConstructBackupCommand(device, firmwareFile, secondary, server, upload, upgradeContext, cancellationToken))
                .ContinueWith(t =>
                {

                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        m_schedulingEngine.Schedule(
                            new OneShotSchedule(m_timeProvider.UtcNow + EvaluateWaitTime(device)), 
                            () => m_commandRunnerService.RunCommand(device, m_updateDetailsCommandFactory.Create(device, CancellationToken.None)),
                            RunOptions.Nothing);
                    }
                    else
                        t.Exception?.UnpackSingleAggregatedOrSelf().Rethrow();
                }, cancellationToken);
        }

        /// <summary>
        /// Devices are listed in the spanning-tree post-order rooted at the single DorroZa node,
        /// so children come before their parents. Traversed nodes not in the set are skipped. With
        /// fewer than 2 devices the tree is not walked, and no DorroZa node is needed. Duplicates
        /// are removed first.
        /// </summary>
        IEnumerable<IKnownDeviceNode> OrderSequence(INetwork network, IEnumerable<IKnownDeviceNode> devicesEnum)
        {
            // Besides dropping duplicates, the set gives the fast membership test used to filter
            // the traversal.
            var devices = new HashSet<IKnownDeviceNode>(devicesEnum);

            if (devices.Count < 2)
            {
                foreach (var d in devices)
                    yield return d;
                yield break;
            }

            // Single() throws unless the network holds exactly one DorroZa node.
            var dorroZaNode = network.Nodes.OfType<IDorroZaNode>().Single();
            // OfType keeps only known-device nodes from the post-order walk, and the loop below
            // keeps its order.
            var traversal = m_networkTraversalOperations.TraverseSpanningTreePostOrder(network, dorroZaNode).OfType<IKnownDeviceNode>();

            foreach (var d in traversal)
            {
                if (devices.Contains(d))
                    yield return d;
            }
        }

        Task RunArchitectureChecks(IEnumerable<IKnownDeviceNode> nodes, CancellationToken cancellationToken)
        {
            // Only vendor device nodes whose Architecture is null or empty are queried, and they
            // are queried at the same time. A failing query writes its error message into that
            // device's status and rethrows. That faults the whole check, so the upgrade stops
            // before any device is upgraded.
            return Task.WhenAll(nodes.OfType<IVendorDeviceNode>().Where(n => string.IsNullOrEmpty(n.Architecture)).ToList()
                .Select(deviceNode => m_commandRunnerService.RunCommand(deviceNode, m_updateArchitectureCommandFactory.Create(deviceNode, cancellationToken))
                    .ContinueWith(t =>
                    {
                        if (t.Exception != null)
                        {
                            deviceNode.OperationStatus = t.Exception.UnpackSingleAggregatedOrSelf().Message;
                            t.Exception.UnpackSingleAggregatedOrSelf().Rethrow();
                        }
                    }, cancellationToken)));
        }

        /// <summary>
        /// Vendor devices with no Ethernet port wait 30 seconds. All other devices wait 1 minute.
        /// </summary>
        TimeSpan EvaluateWaitTime(IKnownDeviceNode device)
        {
            var taldevikDevice = device as IVendorDeviceNode;
            if (taldevikDevice != null)
            {
                var portsUpInMinus2Min = taldevikDevice.Ports.Any(p => p.Type == PortType.Ethernet);
                if (!portsUpInMinus2Min)
                    return TimeSpan.FromSeconds(30);
                return TimeSpan.FromMinutes(1);
            }
            return TimeSpan.FromMinutes(1);
        }
    }
}
