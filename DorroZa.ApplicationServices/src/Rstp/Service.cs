/*
 * Reads and writes spanning tree configuration on devices through the command runner, wrapping
 * each call to the Stp service in a GenericCommand. GetStatus turns the command's callbacks into a
 * task through a TaskCompletionSource. ApplyConfigurations writes one device at a time, ordering
 * several devices by spanning tree post-order from the DorroZa node. Write failures are logged
 * with the device's IP address and shown in the device's status text.
 */
namespace DorroZa.ApplicationServices.Rstp
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using log4net;
	using Models.PhysicalNetwork;
	using Models.Extensions;
	using Services;
	using Common;
	using DorroZa.Services.TaldeVik.Stp;

	public class Service : IService
	{
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
		private readonly Services.TaldeVik.Stp.IService m_rstpService;
		private readonly INetworkTraversalOperations m_networkTraversalOperations;
		private readonly ILog m_log;


		public Service(ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory, Services.TaldeVik.Stp.IService rstpService, INetworkTraversalOperations networkTraversalOperations, ILog log)
		{
			if (commandRunnerService == null)
				throw new ArgumentNullException(nameof(commandRunnerService));
			if (deviceReferenceFactory == null)
				throw new ArgumentNullException(nameof(deviceReferenceFactory));
			if (rstpService == null)
				throw new ArgumentNullException(nameof(rstpService));
			if (networkTraversalOperations == null)
				throw new ArgumentNullException(nameof(networkTraversalOperations));
			if (log == null)
				throw new ArgumentNullException(nameof(log));


			m_commandRunnerService = commandRunnerService;
			m_deviceReferenceFactory = deviceReferenceFactory;
			m_rstpService = rstpService;
			m_networkTraversalOperations = networkTraversalOperations;
			m_log = log;
		}

		public Task<Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken)
		{
			var deviceReference = m_deviceReferenceFactory.Create(device);

			// Only the command's callbacks below complete this source, so the returned task ends
			// when the command reports a result or an error.
			var tcs = new TaskCompletionSource<Status>();

			m_commandRunnerService.RunCommand(device,
				new GenericCommand<Status>(null,
					statusReporter =>
					{
						statusReporter.ReportProgress(-1, "Reading spanning tree configuration.");
						var data = m_rstpService.GetStatus(deviceReference);
						statusReporter.ReportProgress(-1, "Finished reading spanning tree configuration.");
						return data;

					},
					tcs.SetResult,
					ex =>
					{
						// Cancellation is detected after unpacking a single aggregated exception.
						// For other errors, the status text uses the unpacked message, while the
						// task faults with the exception as received.
						if (ex.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
							tcs.SetCanceled();
						else
						{
							device.OperationStatus = $"Failed to read spanning tree configuration: {ex.UnpackSingleAggregatedOrSelf().Message}";
							tcs.SetException(ex);
						}
					}));

			return tcs.Task;
		}

		public async Task ApplyConfigurations(INetwork network, IDictionary<IVendorDeviceNode, Services.TaldeVik.Stp.Configuration> configurations)
		{
			// Zero or one device skips both the ordering and the network lookup. With more
			// devices, ToArray runs OrderDevices and creates all device references before any
			// write.
			var devicesAndReferences =
				(configurations.Count <= 1
					? configurations.Keys
					: OrderDevices(network, configurations.Keys))
				.Select(device => new
				{
					Device = device,
					DeviceReference = m_deviceReferenceFactory.Create(device),
					Configuration = configurations[device]
				}).ToArray();

			foreach (var item in devicesAndReferences)
			{
				// Each write is awaited before the next one starts. In a chain DorroZa–A–B with
				// both A and B configured, B is therefore written before A.
				await m_commandRunnerService.RunCommand(item.Device,
					new GenericCommand(null,
						statusReporter =>
						{
							statusReporter.ReportProgress(-1, "Writing spanning tree configuration.");
							m_rstpService.SetConfiguration(item.DeviceReference, item.Configuration);
							statusReporter.ReportProgress(-1, "Finished writing spanning tree configuration.");
						},
						() => item.Device.OperationStatus = "Spanning tree configuration written.",
						ex =>
						{
							// Logging the IP address shows which device failed when several are
							// written in one call.
							m_log.Error($"Failed to write spanning tree configuration for device {item.DeviceReference.IpAddress}", ex);
							item.Device.OperationStatus = $"Failed to write spanning tree configuration: {ex.UnpackSingleAggregatedOrSelf().Message}";
						}));
			}
		}

		/// <summary>
		/// Yields the requested devices in spanning tree post-order from the single DorroZa node.
		/// Duplicates collapse in the set, and a device the traversal never reaches is never
		/// yielded, so it is never written.
		/// </summary>
		private IEnumerable<IVendorDeviceNode> OrderDevices(INetwork network, IEnumerable<IVendorDeviceNode> deviceEnum)
		{
			var devices = new HashSet<IVendorDeviceNode>(deviceEnum);

			// Single throws unless the network holds exactly one DorroZa node.
			var wec = network.Nodes.OfType<IDorroZaNode>().Single();
			// Only vendor device nodes on the traversal count. Because the set is used only for
			// membership, the yielded order follows the traversal, not the dictionary.
			foreach (var node in m_networkTraversalOperations.TraverseSpanningTreePostOrder(network, wec).OfType<IVendorDeviceNode>())
			{
				if (devices.Contains(node))
					yield return node;
			}
		}
	}
}
