/*
 * Makes real hardware match a planned network. It first checks every device node's firmware
 * against its matched template, then pushes each template's configuration file to the devices in
 * spanning-tree post-order, retrying failed pushes. After a fixed wait it rescans the adapter's
 * first address range and merges freshly queried device nodes into the project's physical network.
 * Apply is the only public entry and runs these steps in that order, so a firmware mismatch throws
 * before any device is touched. Progress text goes out through the status callback, and the
 * cancellation token reaches the sleeps, the configuration writes and the per-device query tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using DorroZa.Services;
using DorroZa.Services.Config;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
	/// <summary>
	/// A service that configures real hardware to emulate a planned network, merges that information
	/// with the project and updates physical connections. 
	/// </summary>
	public class ActuatorService : IActuatorService
	{
		/// <summary>
		/// Counts total tries, not retries: with 3, a device gets its first attempt plus two more,
		/// each preceded by a 20-second sleep, before the last exception is rethrown.
		/// </summary>
		private const int MaxAttempts = 3;
		private const int RetryDelayInSeconds = 20;

		private readonly INetworkTraversalOperations m_networkTraversalOperations;
		private readonly DorroZa.Services.Config.IService m_configService;
		private readonly IDeviceScanner m_deviceScanner;
		private readonly IDeviceQuery m_deviceQuery;
		private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
		private readonly IThreadControl m_threadControl;
		private readonly ILog m_log;
		private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

		public ActuatorService(INetworkTraversalOperations networkTraversalOperations, DorroZa.Services.Config.IService configService,
			IDeviceScanner deviceScanner, IDeviceQuery deviceQuery, IVendorDeviceNodeFactory vendorDeviceNodeFactory, IThreadControl threadControl,
			ILog log, IDeviceReferenceFactory deviceReferenceFactory)
		{
			if (networkTraversalOperations == null) throw new ArgumentNullException("networkTraversalOperations");
			if (configService == null) throw new ArgumentNullException("configService");
			if (deviceScanner == null) throw new ArgumentNullException("deviceScanner");
			if (vendorDeviceNodeFactory == null) throw new ArgumentNullException("vendorDeviceNodeFactory");
			if (threadControl == null) throw new ArgumentNullException("threadControl");
			if (log == null) throw new ArgumentNullException("log");
			if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");
			if (deviceQuery == null) throw new ArgumentNullException("deviceQuery");

			m_networkTraversalOperations = networkTraversalOperations;
			m_configService = configService;
			m_deviceScanner = deviceScanner;
			m_deviceQuery = deviceQuery;
			m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
			m_threadControl = threadControl;
			m_log = log;
			m_deviceReferenceFactory = deviceReferenceFactory;
		}

		/// <summary>
		/// Performs branding on each node in <paramref name="project" />, then waits for the network to stabilize and finally applies
		/// the resulting physical network description to <paramref name="project" />. Will throw if any branding fails.
		/// </summary>
		/// <param name="networkAdapter">The adapter to use for networking between nodes.</param>
		/// <param name="project"></param>
		/// <param name="matchResult"></param>
		/// <param name="statusCallback"></param>
		/// <param name="snmpReadCommunity"></param>
		/// <param name="cancellationToken"></param>
		public void Apply(INetworkAdapter networkAdapter, IProject project, MatchResult matchResult, Action<string> statusCallback,
			string snmpReadCommunity, CancellationToken cancellationToken)
		{
			CheckFirmware(project, matchResult);

			// Devices are restored in spanning-tree post-order from the single DorroZa node, so
			// the farthest devices are configured before the devices that carry traffic to them.
			// Single() throws unless exactly one such node exists, and a device with no entry in
			// MatchedDeviceTemplates throws before it is configured.
			foreach (var device in m_networkTraversalOperations.TraverseSpanningTreePostOrder(project.PhysicalNetwork, project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single()).OfType<IDeviceNode>())
			{
				RestoreConfiguration(device, matchResult.MatchedDeviceTemplates[device], statusCallback, cancellationToken);
			}

			// True when any port connection inside an aggregate connection uses a DSL cable;
			// connections of other types are not examined.
			var hasMeasuredLinks = project.PhysicalNetwork.Connections.OfType<IAggregatePortConnection>()
				.SelectMany(c => c.PortConnections)
				.Any(c => c.PhysicalLayer == PhysicalLayer.DslCable);

			statusCallback("Waiting for network to stabilize...");
			// Networks with DSL links get a three-minute wait instead of two. The sleep honours
			// the cancellation token.
			m_threadControl.Sleep(TimeSpan.FromMinutes(hasMeasuredLinks ? 3 : 2), cancellationToken);

			// The refresh runs only after the wait, so the rescan sees the network as it stands
			// after every restore.
			Refresh(networkAdapter, project.PhysicalNetwork, statusCallback, snmpReadCommunity, cancellationToken);
		}

		private void Refresh(INetworkAdapter networkAdapter, INetwork network, Action<string> statusCallback,
			string snmpReadCommunity, CancellationToken cancellationToken)
		{
			statusCallback("Refreshing device details...");

			// Select is lazy, so each query task is started only when the foreach reaches it, and
			// its Result is read at once; devices are therefore queried one after another, not in
			// parallel. Only the adapter's first CIDR address is scanned, and First throws if the
			// adapter has none.
			foreach (var newNode in m_deviceScanner.IpConfigScan(networkAdapter.CidrAddresses.First().IpAddress).ToArray()
				.Select(d => ScanDetailsAndCreateVendorDeviceNodeAsync(network, networkAdapter, d, snmpReadCommunity, cancellationToken)))
			{
				// Reading Result blocks until the query finishes; a failed or cancelled task
				// surfaces here as an AggregateException and ends the refresh, while nodes merged
				// earlier stay in the network.
				network.AddOrUpdateNode(newNode.Result, true);
			}
		}

		/// <summary>
		/// Pushes the template's configuration to one device, looping until a write completes or
		/// the attempt limit is reached.
		/// </summary>
		private void RestoreConfiguration(IDeviceNode device, IDevice deviceTemplate, Action<string> statusCallback, CancellationToken cancellationToken)
		{
			var success = false;
			var attempts = 0;
			// The text label comes from the template and is used only in status and log messages,
			// while the factory-made reference addresses the real hardware node.
			var deviceReference = FormatDeviceReference(deviceTemplate);
			var configDeviceReference = m_deviceReferenceFactory.Create(device);

			while (!success)
			{
				statusCallback(string.Format("Restoring configuration on {0}", deviceReference));
				try
				{
					// Any exception from the write or its wait, including a cancelled wait, lands
					// in the catch below and counts as one failed attempt.
					m_configService.SetRunningConfigurationAsync(configDeviceReference,
						deviceTemplate.ConfigurationFileContents, cancellationToken).Wait(cancellationToken);
					success = true;
				}
				catch (Exception e)
				{
					attempts++;
					m_log.Error(string.Format("Retrying Restore configuration on {0}, attempt {1} of {2}",
						deviceReference, attempts, MaxAttempts), e);

					// The bare throw rethrows the last failure with its original stack, which
					// aborts Apply for all devices later in the traversal.
					if (attempts >= MaxAttempts)
					{
						m_log.Error("Quiting");
						throw;
					}

					statusCallback(string.Format("Failed to restore configuration on {0}. Retrying in {1} seconds.",
						deviceReference, RetryDelayInSeconds));
					// The retry delay is skipped on the final attempt because the throw above
					// leaves the loop first.
					m_threadControl.Sleep(TimeSpan.FromSeconds(RetryDelayInSeconds), cancellationToken);
				}
			}
		}

		private Task<IVendorDeviceNode> ScanDetailsAndCreateVendorDeviceNodeAsync(INetwork network, INetworkAdapter networkAdapter, IpConfigScannedDevice ipConfigScannedDevice,
			string snmpReadCommunity, CancellationToken cancellationToken)
		{
			// Passing the token to Task.Run means a token that is already cancelled keeps the work
			// from starting, and the task ends as cancelled.
			return Task.Run(() =>
			{
				var detailedScannedDevice = m_deviceQuery.GetBasicUnitData(ipConfigScannedDevice.IP, snmpReadCommunity, cancellationToken);
				// Every node gets the adapter's first CIDR address as its scanned network and
				// mask, the same address Refresh scanned.
				return MakeDevice(network, ipConfigScannedDevice, detailedScannedDevice, networkAdapter.CidrAddresses.First());
			}, cancellationToken);
		}

		private IVendorDeviceNode MakeDevice(INetwork network, IpConfigScannedDevice d, DeviceDetails deviceDetails, CidrAddress interfaceAddress)
		{
			// The node starts with an empty port list; only the scalar details and VLAN ids from
			// the query are copied onto it.
			var newVendorDevice = m_vendorDeviceNodeFactory.Create(network, new List<IVendorPort>());
			newVendorDevice.IPAddress = d.IP;
			newVendorDevice.ScannedNetwork = interfaceAddress.NetworkAddress.IpAddress;
			newVendorDevice.ScannedNetworkMask = interfaceAddress.Netmask;
			newVendorDevice.Location = deviceDetails.Location;
			newVendorDevice.Hostname = deviceDetails.Hostname;
			newVendorDevice.Netmask = deviceDetails.Netmask;
			newVendorDevice.ChassisId = deviceDetails.LldpChassisId;
			newVendorDevice.AvailableMemory = deviceDetails.AvailableMemory;
			newVendorDevice.CpuUsage1 = deviceDetails.CpuUsage1;
			newVendorDevice.CpuUsage5 = deviceDetails.CpuUsage5;
			newVendorDevice.CpuUsage15 = deviceDetails.CpuUsage15;
			newVendorDevice.FRNTMode = deviceDetails.FrntMode;
			newVendorDevice.DefaultGateway = deviceDetails.DefaultGateway;
			newVendorDevice.Model = deviceDetails.Model;
			newVendorDevice.SerialNumber = deviceDetails.SerialNumber;
			newVendorDevice.ChassisTemperature = deviceDetails.ChassisTemperature;
			newVendorDevice.SystemUptime = deviceDetails.SystemUptime;
			newVendorDevice.FirmwareVersion = deviceDetails.FirmwareVersion;
			newVendorDevice.FirmwareBackupVersion = deviceDetails.FirmwareBackupVersion;
			newVendorDevice.Family = deviceDetails.Family;

			foreach (var vlanId in deviceDetails.VlanIds)
			{
				newVendorDevice.VlanIds.Add(vlanId);
			}
			return newVendorDevice;
		}

		private void CheckFirmware(IProject project, MatchResult matchResult)
		{
			// Keyed by template, so Add throws if two device nodes map to the same template and
			// both mismatch.
			var mistmatches = new Dictionary<IDevice, FirmwareMismatch>();

			foreach (var node in project.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
			{
				var actualFirmwareVersion = node.FirmwareVersion;
				var expectedFirmwareVersion = matchResult.MatchedDeviceTemplates[node].OsVersion;

				// Any difference counts, whether the device reports a newer or an older version
				// than the template's OsVersion.
				if (actualFirmwareVersion != expectedFirmwareVersion)
				{
					mistmatches.Add(matchResult.MatchedDeviceTemplates[node], new FirmwareMismatch(expectedFirmwareVersion, actualFirmwareVersion));
				}
			}

			if (mistmatches.Any())
			{
				var message = new StringBuilder();

				foreach (var kvp in mistmatches)
				{
					var deviceReferenceString = FormatDeviceReference(kvp.Key);
					message.AppendLine(string.Format("{0}: Expected firmware {1} but was {2}", deviceReferenceString, kvp.Value.WantedVersion, kvp.Value.ActualVersion));
				}

				// All mismatches are logged as one entry and carried together in the exception, so
				// the caller sees every mismatched device, not just the first.
				m_log.Error(string.Format("Firmware mismatches: \r\n{0}", message));
				throw new FirmwareMismatchException(mistmatches);
			}
		}

		/// <summary>
		/// For hostname "sw1", location "rack2" and model "M" this yields "sw1@rack2 (M)"; with a
		/// null or empty location it yields "sw1 (M)".
		/// </summary>
		private string FormatDeviceReference(IDevice device)
		{
			if (string.IsNullOrEmpty(device.Description.Location))
			{
				return string.Format("{0} ({1})", device.Description.Hostname, device.Description.Model);
			}

			return string.Format("{0}@{1} ({2})", device.Description.Hostname,
				device.Description.Location, device.Description.Model);
		}
	}
}
