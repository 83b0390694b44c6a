/*
 * Models Ethernet port settings and state: per-port configuration with optional ingress and egress
 * rate limits and an aggregating parent port, a link-up flag per port name, and a configuration
 * that lists its ports. An ingress limit is a port speed limit plus a packet match.
 */
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Cli.TaldeVik.Commands.Dto.Eth;

namespace DorroZa.Services.TaldeVik.Eth
{
	public class IngressPortSpeedLimit : PortSpeedLimit
	{
		public IngressPacketMatch PacketMatch { get; set; }
	}

	public class PortConfiguration
	{
		/// <summary>
		/// Stores every argument as given, with no null checks, so either limit and the parent port
		/// may be null.
		/// </summary>
		public PortConfiguration(SingleTaldeVikPortName portName, string speed, string type, IngressPortSpeedLimit ingressLimit, PortSpeedLimit egressLimit, SingleTaldeVikPortName aggregatingParentPort, bool isEnabled)
		{
			PortName = portName;
			Speed = speed;
			Type = type;
			IngressLimit = ingressLimit;
			EgressLimit = egressLimit;
			AggregatingParentPort = aggregatingParentPort;
			IsEnabled = isEnabled;
		}

		public SingleTaldeVikPortName PortName { get; set; }
		public string Speed { get; set; }
		public string Type { get; set; }
		public PortSpeedLimit EgressLimit { get; set; }
		public IngressPortSpeedLimit IngressLimit { get; set; }
		public SingleTaldeVikPortName AggregatingParentPort { get; set; }
		public bool IsEnabled { get; set; }
	}

	public class PortSpeedLimit
	{
		public PortSpeedLimitUnit Unit { get; set; }
		public uint Speed { get; set; }

		/// <summary>
		/// Builds a display string from Speed and Unit; each listed unit gets its own suffix.
		/// </summary>
		public override string ToString()
		{
			switch (Unit)
			{
				case PortSpeedLimitUnit.FramesPerSecond:
					return $"{Speed} fps";

				case PortSpeedLimitUnit.KiloFramesPerSecond:
					return $"{Speed}k fps";

				case PortSpeedLimitUnit.MegaFramesPerSecond:
					// Shown in kilo-frames: Speed 3 prints as "3000k fps".
					return $"{Speed * 1000}k fps";

				case PortSpeedLimitUnit.KiloBitsPerSecond:
					return $"{Speed}k";

				case PortSpeedLimitUnit.MegaBitsPerSecond:
					return $"{Speed}M";

				// Every unit not listed above, including any added later, prints with a "G"
				// suffix.
				default:
					return $"{Speed}G";
			}
		}
	}

	public class PortStatus
	{
		public bool IsLinkUp { get; set; }
	}

	public class Status
	{
		public Dictionary<SingleTaldeVikPortName, PortStatus> PortStatuses { get; set; }
		public Configuration Configuration { get; set; }
	}

	public class Configuration
	{
		public IEnumerable<PortConfiguration> Ports { get; set; }
	}
}
