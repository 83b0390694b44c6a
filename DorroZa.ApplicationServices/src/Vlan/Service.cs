/*
 * Reads and writes VLAN configuration on devices by wrapping calls to the VLAN service in generic
 * commands that the command runner executes. Each command's success and error callbacks are turned
 * into a task through a TaskCompletionSource. A single aggregated exception is unwrapped, a
 * cancellation becomes a cancelled task, and other failures are recorded on the device's operation
 * status. Batch writes start one command per device and wait for all of them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Vlan;
using IService = DorroZa.ApplicationServices.Vlan.IService;

namespace DorroZa.ApplicationServices.Vlan
{
	public class Service : IService
	{
		/// <summary>
		/// All four dependencies are required, and a null one fails construction with
		/// ArgumentNullException.
		/// </summary>
		public Service(IDeviceReferenceFactory deviceReferenceFactory, ICommandRunnerService commandRunnerService,
			Services.TaldeVik.Vlan.IVlanService vlanService, log4net.ILog log)
		{
			if (deviceReferenceFactory == null)
				throw new ArgumentNullException(nameof(deviceReferenceFactory));
			if (commandRunnerService == null)
				throw new ArgumentNullException(nameof(commandRunnerService));
			if (vlanService == null)
				throw new ArgumentNullException(nameof(vlanService));
			if (log == null)
				throw new ArgumentNullException(nameof(log));

			m_deviceReferenceFactory = deviceReferenceFactory;
			m_commandRunnerService = commandRunnerService;
			m_vlanService = vlanService;
			m_log = log;
		}

		public Task<DeviceConfiguration> GetConfiguration(IVendorDeviceNode device, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<DeviceConfiguration>();

			// The reference is created before the command is queued, so the work lambda captures
			// it.
			var deviceReference = m_deviceReferenceFactory.Create(device);

			m_commandRunnerService.RunCommand(device, new GenericCommand<DeviceConfiguration>(
				null,
				statusReporter =>
				{
					statusReporter.ReportProgress(-1, "Reading VLAN configuration.");
					return m_vlanService.GetConfiguration(deviceReference);
				},
				deviceConfiguration =>
				{
					tcs.SetResult(deviceConfiguration);
				},
				ex =>
				{
					// A cancellation, even inside a single-item AggregateException, ends the task
					// as cancelled rather than faulted and leaves the device status unchanged.
					if (ExceptionExtensions.UnpackSingleAggregatedOrSelf(ex) is OperationCanceledException)
					{
						tcs.SetCanceled();
					}
					else
					{
						device.OperationStatus = $"Failed to read VLAN configuration: {ExceptionExtensions.UnpackSingleAggregatedOrSelf(ex).Message}";
						tcs.SetException(ExceptionExtensions.UnpackSingleAggregatedOrSelf(ex));
					}
				}
			));

			// The returned task completes only when the runner invokes one of the two callbacks.
			return tcs.Task;
		}

		private Task<SetVlanConfigurationsResults> ApplyConfiguration(IVendorDeviceNode device, IDeviceReference deviceReference, IList<Configuration> configurations)
		{
			var tcs = new TaskCompletionSource<SetVlanConfigurationsResults>();
			m_commandRunnerService.RunCommand(device, new GenericCommand<SetVlanConfigurationsResults>(
				null,
				statusReporter =>
				{
					// Progress is reported only at 0 before the write and at 100 after it.
					statusReporter.ReportProgress(0, "Writing VLAN configuration.");
					var results = m_vlanService.SetConfiguration(deviceReference, configurations);
					statusReporter.ReportProgress(100, "Writing VLAN configuration.");
					return results;
				},
				results =>
				{
					tcs.SetResult(results);
				},
				ex =>
				{
					if (ExceptionExtensions.UnpackSingleAggregatedOrSelf(ex) is OperationCanceledException)
					{
						tcs.SetCanceled();
					}
					else
					{
						// The full exception is logged with the device address, while the device
						// status gets a fixed message.
						m_log.Error($"Failed to write VLAN configuration for device {device.IPAddress}", ex);
						device.OperationStatus = "Failed to write VLAN configuration.";
						tcs.SetException(ExceptionExtensions.UnpackSingleAggregatedOrSelf(ex));
					}
				}
			));

			return tcs.Task;
		}

		public async Task<IDictionary<IVendorDeviceNode, SetVlanConfigurationsResults>> ApplyConfigurations(IDictionary<IVendorDeviceNode, IList<Configuration>> configurations)
		{
			var results = new ConcurrentDictionary<IVendorDeviceNode, SetVlanConfigurationsResults>();
			// Writes for all devices start together, and each device gets a fresh reference from
			// the factory.
			await Task.WhenAll(configurations.Select(kvp =>
			{
				return ApplyConfiguration(kvp.Key, m_deviceReferenceFactory.Create(kvp.Key), kvp.Value)
					.ContinueWith(t =>
					{
						// Only completed writes are recorded. The continuation itself never
						// faults, so WhenAll does not throw, and a device whose write failed or
						// was cancelled is simply absent from the result. For example, with three
						// devices and one failing write, the result holds two entries.
						if (t.Status == TaskStatus.RanToCompletion)
						{
							results.AddOrUpdate(kvp.Key, _ => t.Result, (_, __) => t.Result);
						}
					});
			}));

			return results;
		}

		private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly Services.TaldeVik.Vlan.IVlanService m_vlanService;
		private readonly log4net.ILog m_log;
	}
}
