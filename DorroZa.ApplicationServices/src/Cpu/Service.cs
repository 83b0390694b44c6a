/*
 * Reads and writes CPU bandwidth limit configurations for devices by wrapping each call to the CPU
 * limit service in a command handed to the command runner. Reads connect the runner's success and
 * failure callbacks to a returned task through a TaskCompletionSource. Writes issue one command
 * per device and join them with Task.WhenAll. Both paths write failure text to the device's
 * OperationStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.CPU;

namespace DorroZa.ApplicationServices.Cpu
{
    public class Service : IService
    {
        public Service(IDeviceReferenceFactory deviceReferenceFactory, ICommandRunnerService commandRunnerService, ICpuLimitService cpuLimitService)
        {
            if (deviceReferenceFactory == null)
                throw new ArgumentNullException("deviceReferenceFactory");
            if (commandRunnerService == null)
                throw new ArgumentNullException("commandRunnerService");

            m_deviceReferenceFactory = deviceReferenceFactory;
            m_commandRunnerService = commandRunnerService;
            m_cpuLimitService = cpuLimitService;
        }

        public Task<Configuration> GetConfiguration(
            IVendorDeviceNode device,
            CancellationToken cancellationToken)
        {
            // The returned task is completed only by the success and failure callbacks below, so
            // its outcome mirrors the command's outcome.
            var tcs = new TaskCompletionSource<Configuration>();
            // The device reference is created on the calling thread before the command is handed
            // to the runner, and the work lambda captures it.
            IDeviceReference deviceReference = m_deviceReferenceFactory.Create(device);

            m_commandRunnerService.RunCommand(
                device,
                new GenericCommand<Configuration>(null,
                statusReporter =>
                {
                    statusReporter.ReportProgress(-1, "Reading CPU bandwidth limit configuration.");
                    var configuration = m_cpuLimitService.GetConfiguration(deviceReference);
                    statusReporter.ReportProgress(-1, "Reading CPU bandwidth limit configuration.");
                    return configuration;
                },
                (data) =>
                {
                    tcs.SetResult(data);
                },
                (ex) =>
                {
                    // A failure may arrive wrapped in an aggregate. Unwrapping a single inner
                    // exception lets a cancellation end as a cancelled task instead of a fault.
                    if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
                    {
                        tcs.SetCanceled();
                    }
                    else
                    {
                        device.OperationStatus = $"Failed to read CPU bandwidth limit configuration: {ex.UnpackSingleAggregatedOrSelf().Message}";
                        // The status text uses the unwrapped message, but the task stores the
                        // exception exactly as it was received.
                        tcs.SetException(ex);
                    }
                }));

            return tcs.Task;
        }

        /// <summary>
        /// Each dictionary entry becomes its own command, and the returned task completes once
        /// every RunCommand task has completed. An empty dictionary yields an already completed
        /// task.
        /// </summary>
        public Task ApplyConfigurations(
        IDictionary<IVendorDeviceNode, Configuration> configurations)
            => Task.WhenAll(
                 configurations.Select(
                     kvp =>
                     {
                         IDeviceReference deviceReference = m_deviceReferenceFactory.Create(kvp.Key);
                         return m_commandRunnerService.RunCommand(
                             kvp.Key,
                             new GenericCommand(
                                 null,
                                 statusReporter =>
                                 {
                                     // Progress is reported as 0 before and 100 after the write,
                                     // around the single SetConfiguration call.
                                     statusReporter.ReportProgress(0, "Writing CPU limit configuration.");
                                     m_cpuLimitService.SetConfiguration(deviceReference, kvp.Value);
                                     statusReporter.ReportProgress(100, "Writing CPU limit configuration.");
                                 },
                                 () =>
                                 {
                                     kvp.Key.OperationStatus = "CPU limit configuration written.";
                                 },
                                 ex =>
                                 {
                                     // This callback records the unwrapped message in the device
                                     // status and does not rethrow it.
                                     kvp.Key.OperationStatus = $"Failed to write CPU limit configuration ({ex.UnpackSingleAggregatedOrSelf().Message})";
                                 })
                             );
                     }
                    )
                );

        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly ICpuLimitService m_cpuLimitService;
    }
}
