/*
 * Converts Ethernet port settings between the service-layer types and the CLI DTOs and runs the
 * matching CLI commands on a device. SetConfiguration turns a Configuration into its DTO and sends
 * it as SetEthConfiguration; GetStatus runs GetEthStatus and turns the returned DTO back into a
 * Status with per-port link state and configuration. The WrapDto overloads convert DTO to service
 * type and the UnwrapDto overloads go the other way, descending from configuration to ports to
 * speed limits to enums. Both public calls pass CancellationToken.None, so they cannot be
 * cancelled.
 */
using System;
using System.Linq;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.CPU;
using DorroZa.Cli.TaldeVik.Commands.Dto.Eth;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.Eth
{
	public class Service : IService
	{
		private readonly IInterpreterService m_interpreterService;

		public Service(IInterpreterService interpreterService)
		{
			if (interpreterService == null) throw new ArgumentNullException(nameof(interpreterService));
			m_interpreterService = interpreterService;
		}

		public void SetConfiguration(IDeviceReference deviceReference, Configuration configuration)
		{
			// The DTO is built inside the command lambda, so conversion errors such as a null
			// Ports list surface only when that lambda is invoked, not at this call.
			m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new SetEthConfiguration(UnwrapDto(configuration)));
		}

		public Status GetStatus(IDeviceReference deviceReference)
		{
			return WrapDto(m_interpreterService.Execute(deviceReference, CancellationToken.None, () => new GetEthStatus()));
		}

		/// <summary>
		/// Null data, configuration or status dictionary is not handled and throws.
		/// </summary>
		private Status WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.Status data)
		{
			return new Status
			{
				Configuration = WrapDto(data.Configuration),
				PortStatuses = data.PortStatuses.ToDictionary(kvp => kvp.Key, kvp => WrapDto(kvp.Value))
			};
		}

		private PortStatus WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortStatus portStatus)
		{
			return new PortStatus
			{
				IsLinkUp = portStatus.IsLinkUp
			};
		}

		private Configuration WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.Configuration data)
		{
			return new Configuration
			{
				Ports = data.Ports.Select(WrapDto).ToList()
			};
		}

		/// <summary>
		/// Null Ports throws; an empty list is sent as an empty list.
		/// </summary>
		private DorroZa.Cli.TaldeVik.Commands.Dto.Eth.Configuration UnwrapDto(Configuration dto)
		{
			return new DorroZa.Cli.TaldeVik.Commands.Dto.Eth.Configuration
			{
				Ports = dto.Ports.Select(UnwrapDto).ToList()
			};
		}

		private PortConfiguration WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortConfiguration data)
		{
			// Null ingress or egress limits stay null; the other fields are copied unchanged.
			return new PortConfiguration(
				data.PortName, 
				data.Speed, 
				data.Type,
				WrapDto(data.IngressLimit),
				WrapDto(data.EgressLimit),
				data.AggregatingParentPort,
				data.IsEnabled);
		}

		private PortSpeedLimit WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimit portSpeedLimit)
		{
			if (portSpeedLimit == null) return null;
			return new PortSpeedLimit
			{
				Speed = portSpeedLimit.Speed,
				Unit = WrapDto(portSpeedLimit.Unit),
			};
		}

		/// <summary>
		/// Both enums have the same members and values, so the value is cast across unchanged.
		/// </summary>
		private PortSpeedLimitUnit WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimitUnit portSpeedLimit)
		{
			return (PortSpeedLimitUnit)portSpeedLimit;
		}

		private IngressPortSpeedLimit WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.IngressPortSpeedLimit ingressLimit)
		{
			if (ingressLimit == null) return null;

			// Unit and Speed are read through the base PortSpeedLimit DTO type, so the base
			// members are used even if the ingress type redeclares them.
			return new IngressPortSpeedLimit
			{
				Unit = WrapDto(((DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimit) ingressLimit).Unit),
				Speed = ((DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimit)ingressLimit).Speed,
				PacketMatch = WrapDto(ingressLimit.PacketMatch)
			};
		}

		private IngressPacketMatch WrapDto(DorroZa.Cli.TaldeVik.Commands.Dto.Eth.IngressPacketMatch packetMatch)
		{
			// A plain cast keeps combined flags, e.g. Broadcast | Multicast (3) stays 3, and an
			// undefined number passes through unchanged rather than failing.
			return (IngressPacketMatch)packetMatch;
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortConfiguration UnwrapDto(PortConfiguration data)
		{
			return new DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortConfiguration(
				data.PortName,
				data.Speed,
				data.Type,
				UnwrapDto(data.IngressLimit),
				UnwrapDto(data.EgressLimit),
				data.AggregatingParentPort,
				data.IsEnabled);
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimit UnwrapDto(PortSpeedLimit portSpeedLimit)
		{
			if (portSpeedLimit == null) return null;
			return new DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimit
			{
				Speed = portSpeedLimit.Speed,
				Unit = UnwrapDto(portSpeedLimit.Unit),
			};
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimitUnit UnwrapDto(PortSpeedLimitUnit portSpeedLimit)
		{
			// Relies on both unit enums sharing the same numeric values; a value added to only one
			// side would be mismatched without any error.
			return (DorroZa.Cli.TaldeVik.Commands.Dto.Eth.PortSpeedLimitUnit)portSpeedLimit;
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.Eth.IngressPortSpeedLimit UnwrapDto(IngressPortSpeedLimit ingressLimit)
		{
			if (ingressLimit == null) return null;

			return new DorroZa.Cli.TaldeVik.Commands.Dto.Eth.IngressPortSpeedLimit
			{
				Unit = UnwrapDto(ingressLimit.Unit),
				Speed = ingressLimit.Speed,
				PacketMatch = UnwrapDto(ingressLimit.PacketMatch)
			};
		}

		private DorroZa.Cli.TaldeVik.Commands.Dto.Eth.IngressPacketMatch UnwrapDto(IngressPacketMatch packetMatch)
		{
			return (DorroZa.Cli.TaldeVik.Commands.Dto.Eth.IngressPacketMatch)packetMatch;
		}
	}
}
