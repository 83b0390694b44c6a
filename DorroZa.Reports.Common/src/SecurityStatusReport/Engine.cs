/*
 * Builds a security status report for the open project's network. Execute refreshes SNMP data and
 * splits the project's device nodes into two groups: supported ones (vendor nodes that pass the
 * firmware check) and unsupported ones. It runs a security status CLI command on each supported
 * device in its own task, then maps every returned record into report DTOs through the overloaded
 * ToReportDto methods on the UI thread. Supported devices get identity fields copied from the
 * network model, while unsupported devices are built from the model alone. MakeConnections then
 * links ports across both groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus;
using Pppoe = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp.PppoeSettings;
using Modem = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp.ModemSettings;
using Vpn = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn;
using Aaa = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa;
using Vlan = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vlan;
using Ssl = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Ssl;
using DorroZa.Cli.TaldeVik.Commands.SecurityStatus;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Cli;
using IpSec = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.IpSec;
using Dto = DorroZa.Reports.Common.SecurityStatusReport.Dto;

namespace DorroZa.Reports.Common.SecurityStatusReport
{
	/// <summary>
	/// Report engine that needs every constructor dependency. It keeps no state between runs apart
	/// from those references, so each Execute call rebuilds the whole report from the current
	/// project.
	/// </summary>
	public class Engine : IReportEngine
	{
		/// <summary>
		/// Each dependency is required: a null argument throws ArgumentNullException naming that
		/// parameter before any field is assigned.
		/// </summary>
		public Engine(
			IGlobalState globalState,
			IUIThreadSynchronizer uiThreadSynchronizer,
			IVendor vendor,
			IEngineServices engineServices,
			IInterpreterService interpreterService,
			IService snmpService,
			IDeviceReferenceFactory deviceReferenceFactory)
		{
			if (globalState == null)
			{
				throw new ArgumentNullException("globalState");
			}

			if (uiThreadSynchronizer == null)
			{
				throw new ArgumentNullException("uiThreadSynchronizer");
			}

			if (vendor == null)
			{
				throw new ArgumentNullException("vendor");
			}

			if (engineServices == null)
			{
				throw new ArgumentNullException("engineServices");
			}

			if (interpreterService == null)
			{
				throw new ArgumentNullException("interpreterService");
			}

			if (snmpService == null)
			{
				throw new ArgumentNullException("snmpService");
			}

			if (deviceReferenceFactory == null)
			{
				throw new ArgumentNullException("deviceReferenceFactory");
			}

			m_globalState = globalState;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
			m_vendor = vendor;
			m_engineServices = engineServices;
			m_interpreterService = interpreterService;
			m_snmpService = snmpService;
			m_deviceReferenceFactory = deviceReferenceFactory;
		}

		/// <summary>
		/// A node counts as supported only if it is an IVendorDeviceNode with a known firmware
		/// version that passes Fullfills against s_requiredTaldeVikVersion; a vendor node whose
		/// FirmwareVersion is null is unsupported.
		/// </summary>
		bool IsSupportedDevice(IDeviceNode node)
		{
			return node is IVendorDeviceNode && node.FirmwareVersion != null && node.FirmwareVersion.Fullfills(s_requiredTaldeVikVersion);
		}

		/// <summary>
		/// Blocks the calling thread until every device has answered, so callers should not run it
		/// on the UI thread. It throws ReportGenerationException on an empty project, and it throws
		/// if cancellation is requested or any device command fails.
		/// </summary>
		public IReportResult Execute(Action<string> callback, CancellationToken cancellationToken)
		{
			// The node count is read through the UI synchronizer and covers every node in the
			// physical network, so a project with one non-device node still passes this check.
			if (m_uiThreadSynchronizer.Call(() => m_globalState.CurrentlyOpenProject.PhysicalNetwork.NodeCount) < 1)
			{
				throw new ReportGenerationException("No devices have been deployed.");
			}

			// The callback only receives progress text; nothing else is reported through it.
			callback.Invoke("Building object model.");

			// Regardless if data has been collected already or not, refresh info to ensure both SNMP- and CLI-managed data is up to date.
			m_snmpService.Refresh(m_globalState.CurrentlyOpenProject.PhysicalNetwork, cancellationToken)
				.Wait(cancellationToken);

			// Supported devices are the vendor nodes passing IsSupportedDevice; the array fixes
			// their order, which later decides the order of report devices.
			var supportedDevices = m_globalState.CurrentlyOpenProject
				.PhysicalNetwork
				.Nodes
				.OfType<IVendorDeviceNode>()
				.Where(IsSupportedDevice)
				.ToArray();

			// Every IDeviceNode failing the check lands here, including non-vendor devices and
			// vendor devices with missing or too old firmware, so each device node ends up in
			// exactly one of the two arrays.
			var unsupportedDevices = m_globalState.CurrentlyOpenProject
				.PhysicalNetwork
				.Nodes
				.OfType<IDeviceNode>()
				.Where(d => !IsSupportedDevice(d))
				.ToArray();

			// ToArray runs inside the synchronized call, so device references are created and
			// tasks started there. Without it the lazy Select would run later off that thread, and
			// enumerating it twice would start every task twice.
			var tasks = m_uiThreadSynchronizer.Call(() => supportedDevices
				.Select(device => m_deviceReferenceFactory.Create(device))
				.Select(deviceReference => Task.Run(() => m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetSecurityStatus()), cancellationToken))
				.ToArray());

			// Waits for all device commands; a faulted task makes Wait throw AggregateException,
			// and a cancelled token throws OperationCanceledException instead of building a
			// partial report.
			Task.WhenAll(tasks)
				.Wait(cancellationToken);

			// All report DTOs, including the mapping of device data, are built inside one
			// synchronized call so network model reads happen on the UI thread.
			return new Result(
				m_uiThreadSynchronizer.Call(() => {
					// Result is read only after WhenAll has completed, so it does not block; the
					// array keeps the order of supportedDevices.
					var devicesFromWebApi = tasks.Select(t => ToReportDto(t.Result)).ToArray();

					var unsupportedDevicesFromNetworkModel =
						unsupportedDevices.Select(d => {
							// Devices without security data are filled from the network model
							// only; missing text fields become "<unknown>", while FirmwareVersion,
							// ChassisId and IPAddress may stay null.
							return new Dto.Device {
								FirmwareVersion = d.FirmwareVersion,
								Image = m_engineServices.LookupDeviceImage(d),
								Hostname = d.Hostname ?? "<unknown>",
								Location = d.Location ?? "<unknown>",
								Model = d.Model ?? "<unknown>",
								Family = d.Family ?? "<unknown>",
								ChassisId = d.ChassisId,
								SerialNumber = d.SerialNumber ?? "<unknown>",
								Ports = d.Ports.Select(p => new Dto.Port {
									IsEnabled = true,
									PortId = p.PortId,
									Name = p.Name,
									IsUp = p.PortConnection != null && p.PortConnection.Up
								}).ToArray(),
								IPAddress = d.IPAddress
							};
						}).ToArray();

					// WeConnect reads from the network model, but does not store data there. Therefore we need to supply these values here, as well.
					devicesFromWebApi.ForEach(d => {
						// Each report device is matched back to its node by IP address. Single
						// throws if no supported node, or more than one, has that address, so
						// addresses must be unique among supported devices.
						var device = supportedDevices.Single(m => Equals(m.IPAddress, d.IPAddress));

						// The image is looked up from the network node, because the device record
						// carries no image.
						d.Image = m_engineServices.LookupDeviceImage(device);
						// The device is flagged when its effective admin password equals the
						// vendor default for its model and firmware version.
						d.UsesDefaultAdminPassword = m_vendor.Devices.AdminPassword(device.Model, device.FirmwareVersion) == device.EffectiveAdminPassword;
						// These identity fields overwrite whatever the report device held, so the
						// network model is the source for naming and inventory data.
						d.Hostname = device.Hostname;
						d.Location = device.Location;
						d.Model = device.Model;
						d.Family = device.Family;
						d.ChassisId = device.ChassisId;
						d.SerialNumber = device.SerialNumber;
						d.FirmwareVersion = device.FirmwareVersion;
					});

					// Both device lists are passed so that links between a supported and an
					// unsupported device can find ports on either side.
					var connections = MakeConnections(devicesFromWebApi.Concat(unsupportedDevicesFromNetworkModel)).ToArray();

					// L2 discovery reads from the network model as well, but does not store data there. Therefore we need to supply the connections,
					// otherwise we won't have any.
					return new Dto.Report {
						Body = new Dto.Body {
							Devices = devicesFromWebApi,
							UnsupportedDevices = unsupportedDevicesFromNetworkModel,
							Connections = connections
						},
						Header = new Dto.Header {
							ProjectName = m_globalState.CurrentlyOpenProject.Name ?? "",
							Generated = DateTime.Now
						},
						TopologyImage = m_engineServices.GetTopologyImage()
					};
				})
			);
		}

		/// <summary>
		/// Lazily yields one connection per member port link of every aggregate connection in the
		/// project. Each connection points at the same Port instances held by the devices, so the
		/// report can relate links to device ports by reference.
		/// </summary>
		IEnumerable<Dto.Connection> MakeConnections(IEnumerable<Dto.Device> devices)
		{
			// Devices with a null ChassisId are left out of the lookup; ToDictionary throws
			// ArgumentException if two devices share a chassis ID.
			var deviceLookup = devices
				.Where(d => d.ChassisId != null)
				.ToDictionary(d => d.ChassisId, d => d);

			// Only IAggregatePortConnection instances are used; any other kind of connection in
			// the model yields nothing.
			foreach (var connection in m_globalState.CurrentlyOpenProject.PhysicalNetwork.Connections.OfType<IAggregatePortConnection>())
			{
				foreach (var portConnection in connection.PortConnections)
				{
					// The indexer throws KeyNotFoundException when an endpoint's chassis is not
					// among the given devices, for example when its device had a null ChassisId.
					var sourceDevice = deviceLookup[connection.Source.ChassisId];
					var targetDevice = deviceLookup[connection.Target.ChassisId];
					// Ports are matched by PortId inside each device's own port array; Single
					// needs exactly one match on each side.
					var sourcePort = sourceDevice.Ports.Single(p => p.PortId == portConnection.SourcePort.PortId);
					var targetPort = targetDevice.Ports.Single(p => p.PortId == portConnection.TargetPort.PortId);
					yield return new Dto.Connection {
						SourcePort = sourcePort,
						TargetPort = targetPort,
					};
				}
			}
		}

		/// <summary>
		/// Converts one device's command output into a report device. Its SNMP, VPN, AAA and
		/// firewall fields are single objects that may be null, so each becomes a zero- or
		/// one-element array.
		/// </summary>
		Dto.Device ToReportDto(DeviceData deviceData)
		{
			// Ports are built first so that AAA MAC filter entries and VLANs can reuse these same
			// instances instead of creating copies.
			var ports = deviceData.Ports.Select(ToReportDto).ToArray();
			var device = new Dto.Device {
				IPAddress = deviceData.Address,
				Snmp = MakeArrayFromSingle(deviceData.Snmp).Select(ToReportDto).ToArray(),
				Vpn = MakeArrayFromSingle(deviceData.Vpn).Select(ToReportDto).ToArray(),
				InstalledCertificates = deviceData.InstalledCertificates.Select(ToReportDto).ToArray(),
				WebCertificate = deviceData.WebCertificate == null ? null : ToReportDto(deviceData.WebCertificate),
				Aaa = MakeArrayFromSingle(deviceData.Aaa).Select(aaa => ToReportDto(ports, aaa)).ToArray(),
				Firewall = MakeArrayFromSingle(deviceData.Firewall).Select(ToReportDto).ToArray(),
				Vlans = deviceData.Vlans.Select(vlan => ToReportDto(ports, vlan)).ToArray(),
				Ports = ports,
				PppoeSettings = deviceData.PppoeSettings.Select(ToReportDto).ToArray(),
				ModemSettings = deviceData.ModemSettings.Select(ToReportDto).ToArray()
			};
			// IPAddress here comes from the command result and is later used to find the matching
			// network node.
			return device;
		}

		Dto.Ppp.PppoeSettings ToReportDto(Pppoe pppoe)
		{
			return new Dto.Ppp.PppoeSettings {
				Id = pppoe.Id,
				IsEnabled = pppoe.IsEnabled,
				IsServer = pppoe.IsServer,
				Interface = pppoe.Interface,
				ServiceName = pppoe.ServiceName,
				PppLinkSettings = ToReportDto(pppoe.PppLinkSettings)
			};
		}

		Dto.Ppp.ModemSettings ToReportDto(Modem modem)
		{
			// DialMode is mapped by enum member name rather than by number, so the report enum
			// must hold a member with the same name or Enum.Parse throws ArgumentException.
			return new Dto.Ppp.ModemSettings {
				Id = modem.Id,
				IsEnabled = modem.IsEnabled,
				DialMode = (Dto.Ppp.DialMode)Enum.Parse(typeof(Dto.Ppp.DialMode), modem.DialMode.ToString()),
				DialString = modem.DialString,
				InitString = modem.InitString,
				SerialPort = modem.SerialPort,
				PppLinkSettings = ToReportDto(modem.PppLinkSettings)
			};
		}

		Dto.Ppp.PppLinkSettings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp.PppLinkSettings ls)
		{
			return new Dto.Ppp.PppLinkSettings {
				AaaMethod = ls.AaaMethod,
				AuthProtocol = (Dto.Ppp.AuthProtocol)Enum.Parse(typeof(Dto.Ppp.AuthProtocol), ls.AuthProtocol.ToString()),
				Crypto = (Dto.Ppp.Crypto)Enum.Parse(typeof(Dto.Ppp.Crypto), ls.Crypto.ToString()),
				DialOnDemand = ls.DialOnDemand,
				DnsServers = ls.DnsServers,
				RemoteAddressRange = ls.RemoteAddressRange,
				Username = ls.Username,
				UsesDefaultPassword = ls.UsesDefaultPassword,
				LocalAddress = ls.LocalAddress,
				MruNegotiation = ls.MruNegotiation,
				ProxyArp = ls.ProxyArp
			};
		}

		Dto.Snmp.Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp.Settings snmp)
		{
			// V2 and V3 are each optional; a device with only V3 configured yields an empty V2
			// array and a one-element V3 array.
			var result = new Dto.Snmp.Settings {
				V2 = MakeArrayFromSingle(snmp.V2).Select(ToReportDto).ToArray(),
				V3 = MakeArrayFromSingle(snmp.V3).Select(ToReportDto).ToArray()
			};
			return result;
		}

		Dto.Snmp.V2Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp.V2Settings v2)
		{
			return new Dto.Snmp.V2Settings {
				ReadCommunity = string.IsNullOrEmpty(v2.ReadCommunity?.Trim()) ? "<not set>" : v2.ReadCommunity,
				WriteCommunity = string.IsNullOrEmpty(v2.WriteCommunity?.Trim()) ? "<not set>" : v2.WriteCommunity,
				TrapCommunity = string.IsNullOrEmpty(v2.TrapCommunity?.Trim()) ? "<not set>" : v2.TrapCommunity,
				TrapHostAddresses = v2.TrapHostAddresses
			};
		}

		Dto.Snmp.V3Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp.V3Settings v3)
		{
			return new Dto.Snmp.V3Settings {
				Users = v3.Users.Select(ToReportDto).ToArray()
			};
		}

		Dto.Snmp.User ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp.User user)
		{
			var result = new Dto.Snmp.User {
				Username = user.Username,
				AuthType = user.AuthType,
				CryptoType = user.CryptoType,
				IsReadOnly = user.IsReadOnly,
				OidTree = user.OidTree
			};
			return result;
		}

		/// <summary>
		/// Turns a possibly null value into an array: null gives a new empty array and anything
		/// else a one-element array, so report fields are never null for optional sections.
		/// </summary>
		T[] MakeArrayFromSingle<T>(T v)
		{
			return v == null ? new T[0] : new[] { v };
		}

		Dto.Vpn.Settings ToReportDto(Vpn.Settings vpn)
		{
			// GRE, IPsec and SSL come as collections and map one to one, while the single optional
			// WeConnectVpn setting becomes a zero- or one-element array.
			return new Dto.Vpn.Settings {
				GreVpns = vpn.GreVpns.Select(ToReportDto).ToArray(),
				IpSecVpns = vpn.IpSecVpns.Select(ToReportDto).ToArray(),
				SslVpns = vpn.SslVpns.Select(ToReportDto).ToArray(),
				WeConnectVpns = MakeArrayFromSingle<Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.WeConnect.Settings>(vpn.WeConnectVpn).Select(ToReportDto).ToArray()
			};
		}

		Dto.Vpn.Gre.Settings ToReportDto(Vpn.Gre.Settings gre)
		{
			return new Dto.Vpn.Gre.Settings {
				InstanceId = gre.InstanceId,
				IsEnabled = gre.IsEnabled,
				LocalAddress = gre.LocalAddress,
				RemoteAddress = gre.RemoteAddress,
				FixedTtl = gre.FixedTtl,
				OutboundInterface = gre.OutboundInterface
			};
		}

		Dto.Vpn.IpSec.Settings ToReportDto(IpSec.Settings ipsec)
		{
			// Certificates are optional and map to null when absent; the IKE and ESP crypto
			// settings are mapped unconditionally.
			return new Dto.Vpn.IpSec.Settings {
				InstanceNumber = ipsec.InstanceNumber,
				IsEnabled = ipsec.IsEnabled,
				IsInitiator = ipsec.IsInitiator,
				OutboundInterface = ipsec.OutboundInterface,
				RemotePeerAddress = ipsec.RemotePeerAddress,
				LocalSubnet = ipsec.LocalSubnet,
				RemoteSubnet = ipsec.RemoteSubnet,
				DeadPeerDetection = ipsec.DeadPeerDetection,
				DeadPeerDetectionDelay = ipsec.DeadPeerDetectionDelay,
				DeadPeerDetectionTimeout = ipsec.DeadPeerDetectionTimeout,
				AggressiveMode = ipsec.AggressiveMode,
				Ike = ToReportDto(ipsec.Ike),
				LocalId = ipsec.LocalId,
				PeerId = ipsec.PeerId,
				Esp = ToReportDto(ipsec.Esp),
				PerfectForwardSecret = ipsec.PerfectForwardSecret,
				IkeLifetime = ipsec.IkeLifetime,
				SecurityAssociationLifetime = ipsec.SecurityAssocationLifetime,
				IsPsk = ipsec.IsPsk,
				LocalCertificate = ipsec.LocalCertificate == null ? null : ToReportDto(ipsec.LocalCertificate),
				RemoteCertificate = ipsec.RemoteCertificate == null ? null : ToReportDto(ipsec.RemoteCertificate)
			};
		}

		Dto.Vpn.IpSec.CryptoSettings ToReportDto(IpSec.CryptoSettings ipsec)
		{
			return new Dto.Vpn.IpSec.CryptoSettings {
				Authentication = ipsec.Authentication,
				DiffieHellmanGroup = ipsec.DiffieHellmanGroup,
				Encryption = ipsec.Encryption
			};
		}

		Dto.Vpn.Ssl.Settings ToReportDto(Ssl.Settings ssl)
		{
			// Each of the four server and client network and security sections is optional and
			// becomes an empty or one-element array. The local certificate, CA certificate and TLS
			// auth key stay null when missing.
			return new Dto.Vpn.Ssl.Settings {
				Id = ssl.Id,
				IsEnabled = ssl.IsEnabled,
				Description = ssl.Description,
				IsClient = ssl.IsClient,
				Type = ssl.Type,
				Protocol = ssl.Protocol,
				Port = ssl.Port,
				OutboundInterface = ssl.OutboundInterface,
				KeepAliveInterval = ssl.KeepAliveInterval,
				KeepAliveRestart = ssl.KeepAliveRestart,
				Compression = ssl.Compression,
				RenegotiationTime = ssl.RenegotiationTime,
				ServerNetworkSettings = MakeArrayFromSingle(ssl.ServerNetworkSettings).Select(ToReportDto).ToArray(),
				ClientNetworkSettings = MakeArrayFromSingle(ssl.ClientNetworkSettings).Select(ToReportDto).ToArray(),
				ServerSecuritySettings = MakeArrayFromSingle(ssl.ServerSecuritySettings).Select(ToReportDto).ToArray(),
				ClientSecuritySettings = MakeArrayFromSingle(ssl.ClientSecuritySettings).Select(ToReportDto).ToArray(),
				DuplicateCommonName = ssl.DuplicateCommonName,
				Crypto = ssl.Crypto,
				HashMethod = ssl.HashMethod,
				LocalCertificate = ssl.LocalCertificate == null ? null : ToReportDto(ssl.LocalCertificate),
				CaCertificate = ssl.CaCertificate == null ? null : ToReportDto(ssl.CaCertificate),
				TlsAuthKey = ssl.TlsAuthKey == null ? null : ToReportDto(ssl.TlsAuthKey)
			};
		}

		Dto.Vpn.Ssl.ServerNetworkSettings ToReportDto(Ssl.ServerNetworkSettings settings)
		{
			// An absent pool stays null; the common name bindings collection is mapped entry by
			// entry.
			return new Dto.Vpn.Ssl.ServerNetworkSettings {
				ClientToClient = settings.ClientToClient,
				MaxClientLimit = settings.MaxClientLimit,
				CommonNameBindings = settings.CommonNameBindings.Select(ToReportDto).ToArray(),
				Pool = settings.Pool == null ? null : ToReportDto(settings.Pool),
				PushedNetworks = settings.PushedNetworks
			};
		}

		Dto.Vpn.Ssl.CommonNameBinding ToReportDto(Ssl.CommonNameBinding cnBinding)
		{
			return new Dto.Vpn.Ssl.CommonNameBinding {
				Name = cnBinding.Name,
				Address = cnBinding.Address
			};
		}

		Dto.Vpn.Ssl.Pool ToReportDto(Ssl.Pool pool)
		{
			return new Dto.Vpn.Ssl.Pool {
				Start = pool.Start,
				End = pool.End,
				Netmask = pool.Netmask
			};
		}

		Dto.Vpn.Ssl.ClientNetworkSettings ToReportDto(Ssl.ClientNetworkSettings settings)
		{
			return new Dto.Vpn.Ssl.ClientNetworkSettings {
				Pull = settings.Pull,
				RemotePeer = settings.RemotePeer
			};
		}

		Dto.Vpn.Ssl.ServerSecuritySettings ToReportDto(Ssl.ServerSecuritySettings settings)
		{
			return new Dto.Vpn.Ssl.ServerSecuritySettings {
				ClientAaa = settings.ClientAaa ?? "<not set>"
			};
		}

		Dto.Vpn.Ssl.ClientSecuritySettings ToReportDto(Ssl.ClientSecuritySettings settings)
		{
			return new Dto.Vpn.Ssl.ClientSecuritySettings {
				Username = settings.Username
			};
		}

		Dto.Vpn.Ssl.TlsAuthKey ToReportDto(Ssl.TlsAuthKey tlsAuthKey)
		{
			return new Dto.Vpn.Ssl.TlsAuthKey {
				Subject = tlsAuthKey.Subject,
				KeyDirection = tlsAuthKey.KeyDirection,
				Label = tlsAuthKey.Label,
				ValidFrom = tlsAuthKey.ValidFrom,
				ValidTo = tlsAuthKey.ValidTo
			};
		}

		Dto.Vpn.WeConnect.Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.WeConnect.Settings weconnect)
		{
			return new Dto.Vpn.WeConnect.Settings {
				LocalInterface = weconnect.LocalInterface
			};
		}

		/// <summary>
		/// Takes the device's port DTOs so MAC filter entries can point at existing ports; every
		/// other AAA section maps without port lookups.
		/// </summary>
		Dto.Aaa.Settings ToReportDto(IEnumerable<Dto.Port> ports, Aaa.Settings aaa)
		{
			return new Dto.Aaa.Settings {
				LoginMethod = aaa.LoginMethod == null ? null : ToReportDto(aaa.LoginMethod),
				LocalUserDatabases = aaa.LocalUserDatabases.Select(ToReportDto).ToArray(),
				RadiusSettings = MakeArrayFromSingle(aaa.RadiusSettings).Select(ToReportDto).ToArray(),
				TacacsSettings = MakeArrayFromSingle(aaa.TacacsSettings).Select(ToReportDto).ToArray(),
				MacFilterLists = aaa.MacFilterLists.Select(list => ToReportDto(ports, list)).ToArray(),
				Ieee8021xSettings = MakeArrayFromSingle(aaa.Ieee8021xSettings).Select(ToReportDto).ToArray()
			};
		}

		Dto.Aaa.LoginMethod ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.LoginMethod loginMethod)
		{
			return new Dto.Aaa.LoginMethod {
				Type = loginMethod.Type,
				Name = loginMethod.Name
			};
		}

		Dto.Aaa.LocalUser.Database ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.LocalUser.Database database)
		{
			return new Dto.Aaa.LocalUser.Database {
				Users = database.Users.Select(ToReportDto).ToArray()
			};
		}

		Dto.Aaa.LocalUser.User ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.LocalUser.User user)
		{
			return new Dto.Aaa.LocalUser.User {
				Username = user.Username
			};
		}

		Dto.Aaa.Radius.Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius.Settings settings)
		{
			return new Dto.Aaa.Radius.Settings {
				Servers = settings.Servers.Select(ToReportDto).ToArray(),
				ServerGroups = settings.ServerGroups.Select(ToReportDto).ToArray()
			};
		}

		Dto.Aaa.Tacacs.Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Tacacs.Settings settings)
		{
			return new Dto.Aaa.Tacacs.Settings {
				Servers = settings.Servers.Select(ToReportDto).ToArray(),
				ServerGroups = settings.ServerGroups.Select(ToReportDto).ToArray()
			};
		}

		Dto.Aaa.Tacacs.Server ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Tacacs.Server server)
		{
			return new Dto.Aaa.Tacacs.Server {
				Id = server.Id,
				Address = server.Address,
				Port = server.Port
			};
		}

		Dto.Aaa.Tacacs.ServerGroup ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Tacacs.ServerGroup serverGroup)
		{
			return new Dto.Aaa.Tacacs.ServerGroup {
				Id = serverGroup.Id,
				Description = serverGroup.Description,
				Servers = serverGroup.Servers.Select(ToReportDto).ToArray()
			};
		}

		Dto.Aaa.MacFilter.List ToReportDto(IEnumerable<Dto.Port> ports, Aaa.MacFilter.List list)
		{
			return new Dto.Aaa.MacFilter.List {
				Id = list.Id,
				Description = list.Description,
				Entries = list.Entries.Select(entry => ToReportDto(ports, entry)).ToArray()
			};
		}

		Dto.Aaa.MacFilter.MacEntry ToReportDto(IEnumerable<Dto.Port> ports, Aaa.MacFilter.MacEntry macEntry)
		{
			// The MAC wildcard is stored as its ToString text, and an entry without a port keeps a
			// null Port instead of a lookup.
			return new Dto.Aaa.MacFilter.MacEntry {
				MacWildcard = macEntry.MacWildcard.ToString(),
				Description = macEntry.Description,
				Port = macEntry.Port == null ? null : ToReportDtoRef(ports, macEntry.Port)
			};
		}

		Dto.Aaa.Ieee8021x.Settings ToReportDto(Aaa.Ieee8021x.Settings ieee)
		{
			// Either server method may be absent independently; each maps to null when missing.
			return new Dto.Aaa.Ieee8021x.Settings {
				Id = ieee.Id,
				Description = ieee.Description,
				ServerGroupMethod = ieee.ServerGroupMethod == null ? null : ToReportDto(ieee.ServerGroupMethod),
				ServerMethod = ieee.ServerMethod == null ? null : ToReportDto(ieee.ServerMethod)
			};
		}

		Dto.Aaa.Radius.ServerGroup ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius.ServerGroup serverGroup)
		{
			return new Dto.Aaa.Radius.ServerGroup {
				Id = serverGroup.Id,
				Description = serverGroup.Description,
				Servers = serverGroup.Servers.Select(ToReportDto).ToArray()
			};
		}

		Dto.Aaa.Radius.Server ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius.Server server)
		{
			return new Dto.Aaa.Radius.Server {
				Id = server.Id,
				Address = server.Address,
				Port = server.Port
			};
		}

		Dto.Certificate ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Certificate certificate)
		{
			return new Dto.Certificate {
				Label = certificate.Label,
				Subject = certificate.Subject,
				ValidFrom = certificate.ValidFrom,
				ValidTo = certificate.ValidTo
			};
		}

		Dto.Firewall.Settings ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Firewall.Settings firewall)
		{
			// Firewall state is carried only as raw CLI output text, without further parsing.
			return new Dto.Firewall.Settings {
				CliOutput = firewall.CliOutput
			};
		}

		Dto.Vlan ToReportDto(IEnumerable<Dto.Port> portsEnum, Vlan vlan)
		{
			// The port sequence is copied to an array once, so every lookup below scans the same
			// Port instances.
			var ports = portsEnum.ToArray();
			return new Dto.Vlan {
				Vid = vlan.Vid,
				EnabledServices = vlan.EnabledServices,
				AssignedPorts = vlan.AssignedPorts.Select(vport => ToReportDto(ports, vport)).ToArray(),
				MacFilterList = vlan.MacFilterList == null ? null : ToReportDto(ports, vlan.MacFilterList),
				Ieee8021xInstance = vlan.Ieee8021xInstance == null ? null : ToReportDto(vlan.Ieee8021xInstance),
				PortAccessExcludedPorts = vlan.PortAccessExcludedPorts.Select(p => ToReportDtoRef(ports, p)).ToArray(),
				InterfaceAddresses = vlan.InterfaceAddresses
			};
		}

		Dto.VlanPort ToReportDto(IEnumerable<Dto.Port> ports, Cli.TaldeVik.Commands.Dto.SecurityStatus.VlanPort vlanPort)
		{
			return new Dto.VlanPort {
				Port = ToReportDtoRef(ports, vlanPort.Port),
				IsTagged = vlanPort.IsTagged
			};
		}

		/// <summary>
		/// Creates a new report port; it is used only for the device's own port list, while
		/// references elsewhere go through ToReportDtoRef.
		/// </summary>
		Dto.Port ToReportDto(Cli.TaldeVik.Commands.Dto.SecurityStatus.Port port)
		{
			return new Dto.Port {
				PortId = port.PortId,
				IsEnabled = port.IsEnabled,
				IsUp = port.IsUp,
				Name = port.Name
			};
		}

		/// <summary>
		/// Returns the already created port with the same PortId rather than a new object. Single
		/// throws InvalidOperationException when no port or several ports share that ID.
		/// </summary>
		Dto.Port ToReportDtoRef(IEnumerable<Dto.Port> ports, Cli.TaldeVik.Commands.Dto.SecurityStatus.Port port)
		{
			return ports.Single(p => p.PortId == port.PortId);
		}

		readonly IGlobalState m_globalState;

		readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

		/// <summary>
		/// Runs the security status command for one device reference; it is called concurrently
		/// from several tasks.
		/// </summary>
		readonly IInterpreterService m_interpreterService;

		readonly IVendor m_vendor;

		/// <summary>
		/// Supplies device images and the topology image; it is called only inside synchronized
		/// calls in Execute.
		/// </summary>
		readonly IEngineServices m_engineServices;
		readonly IDeviceReferenceFactory m_deviceReferenceFactory;
		/// <summary>
		/// Refreshed before any device is queried so SNMP-sourced network model data is current for
		/// the report.
		/// </summary>
		readonly IService m_snmpService;

		/// <summary>
		/// Firmware version that IsSupportedDevice checks nodes against with Fullfills; nodes
		/// failing that check are reported without security data.
		/// </summary>
		static readonly DorroZa.Common.Version s_requiredTaldeVikVersion = DorroZa.Common.Version.Parse("4.20.0");
	}
}
