using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Services.TaldeVik.Frnt;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Cli;
using log4net;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.Frnt
{
    /// <summary>
    /// Controller for the FRNT feature.
    /// </summary>
    public class Service : IService
    {
        private const int ConfigurationStablizationTimeInSeconds = 5;
        private const int MaxValidationCount = 4;
        private const int ValidationBackoffPeriodInSeconds = 5;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly DorroZa.Services.TaldeVik.Frnt.IFrntService m_frntService;
        private readonly INetworkTraversalOperations m_networkTraversalOperations;
        private readonly IStatusReporter m_statusReporter;
        private readonly IThreadControl m_threadControl;
        private readonly IInterpreterService m_interpreterService;
        private readonly ILog m_log;
        private readonly DorroZa.ApplicationServices.Snmp.IService m_snmpService;

        /// <summary>
        /// Initializes a new instance of the Service class.
        /// </summary>
        /// <param name="commandRunnerService">Abstraction for running command against devices.</param>
        /// <param name="deviceReferenceFactory">Factory for creating IDeviceReference instances</param>
        /// <param name="frntService">Commands related to the FRNT feature.</param>
        /// <param name="networkTraversalOperations">Operations for traversing network objects.</param>
        /// <param name="statusReporter">Abstraction for status reporting.</param>
        /// <param name="threadControl">Abstraction for thread control.</param>
        /// <param name="interpreterService">Managed ID/password access.</param>
        /// <param name="log">Diagnostic logging</param>
        /// <param name="snmpService">SNMP operations for refreshing device state.</param>
        public Service(ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory, DorroZa.Services.TaldeVik.Frnt.IFrntService frntService, INetworkTraversalOperations networkTraversalOperations, IStatusReporter statusReporter, IThreadControl threadControl, IInterpreterService interpreterService, ILog log, DorroZa.ApplicationServices.Snmp.IService snmpService)
        {
            if (commandRunnerService == null)
            {
                throw new ArgumentNullException("commandRunnerService");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            if (frntService == null)
            {
                throw new ArgumentNullException("frntService");
            }

            if (networkTraversalOperations == null)
            {
                throw new ArgumentNullException("networkTraversalOperations");
            }

            if (statusReporter == null)
            {
                throw new ArgumentNullException("statusReporter");
            }

            if (threadControl == null)
            {
                throw new ArgumentNullException("threadControl");
            }
        
            if (interpreterService == null)
            {
                throw new ArgumentNullException("interpreterService");
            }
        
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (snmpService == null)
            {
                throw new ArgumentNullException("snmpService");
            }
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_frntService = frntService;
            m_networkTraversalOperations = networkTraversalOperations;
            m_statusReporter = statusReporter;
            m_threadControl = threadControl;
            m_interpreterService = interpreterService;
            m_log = log;
            m_snmpService = snmpService;
        }

        /// <summary>
        /// Gets the FRNT status of the given device.
        /// </summary>
        /// <param name="device">Device to get FRNT status of.</param>
        /// <param name="cancellationToken">Control for cancelling operation.</param>
        /// <returns>FRNT status of the given device.</returns>
        public Task<Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken)
        {
            // The result comes back through the success and failure callbacks of RunCommand, and
            // the TaskCompletionSource turns them into a Task.
            var tcs = new TaskCompletionSource<Status>();
            IDeviceReference deviceReference = m_deviceReferenceFactory.Create(device);
            m_commandRunnerService.RunCommand(device, new GenericCommand<Status>(null, statusReporter =>
                {
                    statusReporter.ReportProgress(-1, "Reading FRNT configuration.");
                    var result = m_frntService.GetStatus(deviceReference);
                    statusReporter.ReportProgress(-1, "Finished reading FRNT configuration.");
                    return result;
                }, status => tcs.SetResult(status), ex =>
                    {
                        // Cancellation cancels the task and leaves the device's OperationStatus
                        // untouched. Other failures are recorded on the device and then fault the
                        // task.
                        if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
                        {
                            tcs.SetCanceled();
                            return;
                        }
                        device.OperationStatus =  string.Format("Failed to read FRNT configuration: {0}", ex.UnpackSingleAggregatedOrSelf().Message);
                        tcs.SetException(ex);

                    }));
            return tcs.Task;
        }

        /// <summary>
        /// Applies a set of FRNT configurations.
        /// </summary>
        /// <param name="network">The network topology</param>
        /// <param name="configurations">The configurations to apply</param>
        /// <returns>Task that will be completed once all configurations have been successfully applied</returns>
        public Task ApplyConfigurations(INetwork network, IDictionary<IVendorDeviceNode, Configuration> configurations)
        {
            // The continuation runs whether the apply succeeded, faulted or was cancelled, so
            // progress reporting is always cleared. The returned task is the unwrapped apply task,
            // so a fault or cancellation in the apply reaches the caller through this task.
            return ApplyConfigurationsAux(network, configurations).ContinueWith(t => { m_statusReporter.ReportProgress(null); return t; }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        private async Task ApplyConfigurationsAux(INetwork network, IDictionary<IVendorDeviceNode, Configuration> configurations)
        {
            m_statusReporter.ReportProgress(new StatusProgressEvent(0,"Applying FRNT configuration.")); 

            //  we want the nodes updated in an order such that the interpreter does not get broken trying to communicate with already updated nodes reachable only through
            //  nodes not being updated
            //  Ordering can only be done properly when the real node configuration is known, which is obtained when device nodes are discovered and updated on the node topology
            //  map. If there is only one device being updated, no ordering is necessary and we can avoid the costly discovery step. If we do not update the real
            //  configuration, we cannot be sure that Find all ports with a given FRNT Role will identify them positively for all cases (e.g. if a ring becomes
            //  unidentified)
            IEnumerable<IVendorDeviceNode> devices;

            // The refresh and ordering are done only when more than one device is updated. A
            // single device needs no ordering, so the costly discovery is skipped.
            if (configurations.Count > 1)
            {
                // The ordering needs the real node configuration, which is known only after the
                // devices are rediscovered here.
                await m_snmpService.Refresh(network, configurations.Keys, CancellationToken.None);
                devices = OrderDevices(network, configurations.Keys);
            }
            else
            {
                devices = configurations.Keys;
            }

            // ToArray fixes the order and the device references once, so the apply, validate and
            // persist steps all use the same reference objects and the same sequence.
            var configurationPath = devices
                .Select(device => new
                {
                    Device = device, 
                    DeviceReference = m_deviceReferenceFactory.Create(device), 
                    Configuration = configurations[device]
                })
                .ToArray();
            
            // Devices are configured one at a time, in order, because changing one device can cut
            // off the path to the devices after it.
            foreach(var item in configurationPath)
            {
                await RunOnNodeContext(item.Device, "Applying FRNT configuration.", () => 
                    m_frntService.SetConfiguration(item.DeviceReference, item.Configuration));
            }

            m_statusReporter.ReportProgress(new StatusProgressEvent(33, "Waiting for devices to stabilize."));

            // This blocks the current thread for 5 s so the rings can settle before any device is
            // read back.
            m_threadControl.Sleep(TimeSpan.FromSeconds(ConfigurationStablizationTimeInSeconds));

            m_statusReporter.ReportProgress(new StatusProgressEvent(67,"Validating FRNT configuration."));

            // Validation runs on all devices in parallel. Task.WhenAll waits for every device and
            // faults if any validation fails, so persisting is skipped in that case.
            await Task.WhenAll(
                configurationPath.Select(item => RunOnNodeContext(item.Device, "Validating FRNT configuration.", () =>
                {
                    //  force invalidate of the interpreter. Otherwise it will timeout and fail to log in connecting to the new one                    
                    m_interpreterService.InvalidateInterpreter(item.DeviceReference);
                    // A null result means the device could not be read, and the loop tries again.
                    // True or false is final: true returns, and false throws without further
                    // retries.
                    for (int i = 0; i < MaxValidationCount; i++)
                    {
                        bool? validationResult = ValidateConfigurationOnce(item.DeviceReference, item.Configuration);
                        if (validationResult.HasValue)
                        {
                            if (validationResult.Value)
                            {
                                return;
                            }

                            throw new ApplicationException(String.Format("Configuration written to {0} is not valid", item.DeviceReference.IpAddress));
                        }

                        // There is no sleep after the last attempt. With 4 attempts and a 5 s
                        // backoff, a device that never answers costs about 15 s of sleep plus the
                        // time of four reads.
                        if (i + 1 != MaxValidationCount)
                        {
                            m_threadControl.Sleep(TimeSpan.FromSeconds(ValidationBackoffPeriodInSeconds));
                        }
                    }

                    // This is reached only when all attempts failed to read the device. It is
                    // never reached when a configuration was read but did not match.
                    throw new ApplicationException(String.Format("Validation failed when {0} no longer responds", item.DeviceReference.IpAddress));
                })));

            // Configuration is persisted only after every device has passed validation.
            m_statusReporter.ReportProgress(new StatusProgressEvent(95, "Persisting FRNT configuration."));

            await Task.WhenAll(
                configurationPath.Select(item => RunOnNodeContext(item.Device, "Persisting FRNT configuration.", () => 
                    m_frntService.PersistConfiguration(item.DeviceReference))));
      
            // The status is set on every device only after all persist commands have finished
            // without fault.
            foreach (var device in configurationPath)
            {
                device.Device.OperationStatus = "FRNT configuration applied.";
            }

            // The device state is refreshed afterwards so the topology shows the applied
            // configuration.
            await m_snmpService.Refresh(network, configurationPath.Select(p => p.Device), CancellationToken.None);
        }

        private Boolean? ValidateConfigurationOnce(IDeviceReference deviceReference, Configuration configuration)
        {
            try
            {
                // Object.Equals makes a null configuration on either side count as a mismatch
                // unless both are null. Otherwise the result depends on how Configuration
                // overrides Equals.
                return Object.Equals(m_frntService.GetStatus(deviceReference).Configuration, configuration);
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("Exception when trying to get configuration for validation for device {0}", deviceReference.IpAddress), ex);
                return null;
            }
        }

        private Task RunOnNodeContext(INetworkNode node, string statusText, Action action)
        {
            try
            {
                Task runCommandTask = m_commandRunnerService.RunCommand(node, new GenericCommand(null, statusReporter =>
                {
                    statusReporter.ReportProgress(-1, statusText);
                    action();
                }));

                //  The RunCommand task may interestingly enough be faulted already when the task is returned.  Most likely caused by command queue being shut down.
                //  So it seems that one cannot count on a faulted state being handled through the .ContinueWith delegate.
                if (runCommandTask.Exception != null)
                {
                    runCommandTask.Exception.UnpackSingleAggregatedOrSelf().Rethrow();
                }

                return runCommandTask;
            }
            catch (AggregateException aggEx)
            {
                // Nested AggregateExceptions that each hold exactly one inner exception are
                // unwrapped down to that inner exception. With several inner exceptions, the
                // aggregate is rethrown as it is.
                if (aggEx.InnerExceptions.Count == 1)
                {
                    Exception inner = aggEx.InnerExceptions[0];
                    while (inner is AggregateException)
                    {
                        var agg = inner as AggregateException;
                        if (agg.InnerExceptions.Count == 1)
                        {
                            inner = agg.InnerExceptions[0];
                        }
                        else
                        {
                            break;
                        }
                    }

                    inner.Rethrow();                    
                }

                throw;
            }
        }

        /// <summary>
        /// Lazily yields the requested devices in spanning-tree post-order. Devices not reached by
        /// the traversal are dropped from the result.
        /// </summary>
        private IEnumerable<IVendorDeviceNode> OrderDevices(INetwork network, IEnumerable<IVendorDeviceNode> deviceEnum)
        {
            HashSet<IVendorDeviceNode> devices = new HashSet<IVendorDeviceNode>(deviceEnum);
            // Single() throws unless the network holds exactly one IDorroZaNode, which is the
            // root of the traversal.
            IDorroZaNode dorroZa = network.Nodes.OfType<IDorroZaNode>().Single();
            foreach (var node in m_networkTraversalOperations.TraverseSpanningTreePostOrder(network, dorroZa).OfType<IVendorDeviceNode>())
            {
                // Only devices in the requested set are yielded, in post-order, so devices farther
                // from the IDorroZaNode root are updated before the nodes that carry traffic to
                // them.
                if (devices.Contains(node))  yield return node;
            }            
        }
    }
}
