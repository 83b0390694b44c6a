/*
 * Reads and writes SHDSL port configuration on devices through the command runner, wrapping each
 * call to the SHDSL service in a GenericCommand. GetStatus turns the command's callbacks into a
 * task with a TaskCompletionSource. ApplyConfigurations writes devices one at a time. When there
 * are several, OrderDevices sets their order by walking the network's spanning tree from its
 * DorroZa node in post-order and keeping only the requested devices.
 */
namespace DorroZa.ApplicationServices.Ports.Shdsl
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Common;
	using Models.PhysicalNetwork;
	using Models.Extensions;
	using Services;

	public class Service : IService
	{
		private readonly INetworkTraversalOperations m_networkTraversalOperations;
		private readonly Services.TaldeVik.Shdsl.IService m_shdslService;
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

		public Service(INetworkTraversalOperations networkTraversalOperations, Services.TaldeVik.Shdsl.IService shdslService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
		{
			if (networkTraversalOperations == null)
				throw new ArgumentNullException(nameof(networkTraversalOperations));
			if (shdslService == null)
				throw new ArgumentNullException(nameof(shdslService));
			if (commandRunnerService == null)
				throw new ArgumentNullException(nameof(commandRunnerService));
			if (deviceReferenceFactory == null)
				throw new ArgumentNullException(nameof(deviceReferenceFactory));


			m_networkTraversalOperations = networkTraversalOperations;
			m_shdslService = shdslService;
			m_commandRunnerService = commandRunnerService;
			m_deviceReferenceFactory = deviceReferenceFactory;
		}

		public Task<Services.TaldeVik.Shdsl.Status> GetStatus(IVendorDeviceNode device, CancellationToken cancellationToken)
		{
			var deviceReference = m_deviceReferenceFactory.Create(device);

			var tcs = new TaskCompletionSource<Services.TaldeVik.Shdsl.Status>();

			m_commandRunnerService.RunCommand(device,
				new GenericCommand<Services.TaldeVik.Shdsl.Status>(null,
					statusReporter =>
					{
						statusReporter.ReportProgress(-1, "Reading SHDSL configuration...");
						return m_shdslService.GetConfiguration(deviceReference);
					},
					tcs.SetResult,
					ex =>
					{
						// The exception is tested as received, not unpacked, so only a direct
						// OperationCanceledException gives a canceled task. Anything else faults
						// the task and puts the exception's message on the device.
						if (ex is OperationCanceledException)
							tcs.SetCanceled();
						else
						{
							device.OperationStatus = $"Failed to read SHDSL configuration ({ex.Message})";
							tcs.SetException(ex);
						}
					}));

			return tcs.Task;
		}



		/// <summary>
		/// Devices are written one after another. With more than one device they follow spanning
		/// tree post-order from the DorroZa node.
		/// </summary>
		public async Task ApplyConfigurations(INetwork network, IDictionary<IVendorDeviceNode, Services.TaldeVik.Shdsl.DeviceConfiguration> configurations)
		{
			// With zero or one device no ordering is needed, so the network is not consulted and
			// it need not contain a DorroZa node. ToArray runs the ordering and creates every
			// device reference before the first write. The dictionary lookup always succeeds
			// because each device came from its keys.
			var devicesAndReferences =
				(configurations.Count <= 1
					? configurations.Keys
					: OrderDevices(network, configurations.Keys))
				.Select(device => new
				                  {
					                  Device = device,
					                  DeviceReference = m_deviceReferenceFactory.Create(device),
					                  Configuration = configurations[device]
				                  })
				.ToArray();

			foreach (var item in devicesAndReferences)
			{
				// Each command is awaited before the next one starts, which keeps writes
				// sequential. For a chain DorroZa–A–B with both A and B configured, post-order
				// yields B and then A, so the farther device is written first.
				await m_commandRunnerService.RunCommand(item.Device,
				                                        new GenericCommand(null,
				                                                           statusReporter =>
				                                                           {
					                                                           statusReporter.ReportProgress(-1,
					                                                                                         "Setting SHDSL configuration...");
					                                                           m_shdslService.SetConfiguration(item.DeviceReference,
					                                                                                           item.Configuration);
				                                                           },
				                                                           () => item.Device.OperationStatus = "SHDSL configuration written.",
				                                                           ex =>
					                                                           item.Device.OperationStatus =
					                                                                                    $"Failed to write SHDSL configuration ({ex.Message})"));
			}
		}

		/// <summary>
		/// Runs lazily, only when the caller enumerates it. Requested devices that the traversal
		/// never reaches are left out, so they are never written.
		/// </summary>
		private IEnumerable<IVendorDeviceNode> OrderDevices(INetwork network, IEnumerable<IVendorDeviceNode> deviceEnum)
		{
			var devices = new HashSet<IVendorDeviceNode>(deviceEnum);

			// Throws unless there is exactly one DorroZa node in the network.
			var wec = network.Nodes.OfType<IDorroZaNode>().Single();
			// Only vendor device nodes on the traversal are considered, and each is kept if it is
			// in the requested set.
			foreach (var node in m_networkTraversalOperations.TraverseSpanningTreePostOrder(network, wec).OfType<IVendorDeviceNode>())
			{
				if (devices.Contains(node))
					yield return node;
			}
		}
	}
}
