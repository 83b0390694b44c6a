/*
 * Reads and writes Ethernet port configuration on devices by wrapping calls to the eth service in
 * GenericCommand objects that the command runner executes. GetStatus turns the command's success
 * and error callbacks into a task through a TaskCompletionSource. ApplyConfigurations starts one
 * write per device and combines them with Task.WhenAll, so writes to different devices happen in
 * no set order.
 */
namespace DorroZa.ApplicationServices.Ports.Ethernet
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using log4net;
	using Common;
	using Models.PhysicalNetwork;
	using Services;
	using Models.Extensions;

	public class Service : IService
	{
		private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly Services.TaldeVik.Eth.IService m_ethernetService;
		private readonly ILog m_log;


		public Service(IDeviceReferenceFactory deviceReferenceFactory, ICommandRunnerService commandRunnerService,
			Services.TaldeVik.Eth.IService ethernetService, ILog log)
		{
			if (deviceReferenceFactory == null)
				throw new ArgumentNullException(nameof(deviceReferenceFactory));
			if (commandRunnerService == null)
				throw new ArgumentNullException(nameof(commandRunnerService));
			if (ethernetService == null)
				throw new ArgumentNullException(nameof(ethernetService));
			if (log == null)
				throw new ArgumentNullException(nameof(log));

			m_deviceReferenceFactory = deviceReferenceFactory;
			m_commandRunnerService = commandRunnerService;
			m_ethernetService = ethernetService;
			m_log = log;
		}



		public Task<Services.TaldeVik.Eth.Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken)
		{
			var deviceReference = m_deviceReferenceFactory.Create(device);

			// Only the callbacks passed to the command below complete this source, so the returned
			// task finishes when the command reports a result or an error.
			var tcs = new TaskCompletionSource<Services.TaldeVik.Eth.Status>();

			m_commandRunnerService.RunCommand(device,
				new GenericCommand<Services.TaldeVik.Eth.Status>(null,
					statusReporter =>
					{
						statusReporter.ReportProgress(0, "Reading eth configuration.");
						var data = m_ethernetService.GetStatus(deviceReference);
						statusReporter.ReportProgress(100, "Reading eth configuration.");
						return data;

					},
					tcs.SetResult,
					ex =>
					{
						// A single exception wrapped in an aggregate is unpacked first, so a
						// wrapped cancellation yields a canceled task rather than a faulted one.
						// Any other error faults the task with the unpacked exception and leaves a
						// failure message on the device.
						if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
							tcs.SetCanceled();
						else
						{
							tcs.SetException(ex.UnpackSingleAggregatedOrSelf());
							device.OperationStatus = $"Failed to read eth configuration.";
						}
					}));

			return tcs.Task;
		}

		public Task ApplyConfigurations(IDictionary<IVendorDeviceNode, Services.TaldeVik.Eth.Configuration> configurations)
		{
			// A device reference is created for each key just before that key's write starts, and
			// all writes run concurrently.
			return Task.WhenAll(
				configurations.Select(kvp => ApplyConfiguration(kvp.Key, m_deviceReferenceFactory.Create(kvp.Key), kvp.Value)));
		}

		private Task ApplyConfiguration(IVendorDeviceNode device, IDeviceReference deviceReference, Services.TaldeVik.Eth.Configuration configuration)
		{
			return m_commandRunnerService.RunCommand(device,
				new GenericCommand(null,
					statusReporter =>
					{
						statusReporter.ReportProgress(-1, "Writing eth configuration.");
						m_ethernetService.SetConfiguration(deviceReference, configuration);
					},
					() => device.OperationStatus = "Eth configuration written.",
					ex =>
					{
						// A failed write is logged with its exception and also shown in the
						// device's status text.
						m_log.Error("Failed to write eth configuration.", ex);
						device.OperationStatus = "Failed to write eth configuration.";
					}));
		}
	}
}
