/*
 * Builds an Ethernet status snapshot: port details are fetched and filtered to Ethernet ports, and
 * each port gets a configuration seeded with its aggregate parent. The "do show ports" listing
 * then supplies each port's type and link state. Next, each port's context is entered to read its
 * speed, ingress rate limit, egress shaping and enable state, which the two regexes and converters
 * parse. The finally block unwinds the session to the root context whether or not an exception was
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Eth;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.Eth.Configuration;
	public class GetEthStatus : Command<Status>
	{
		/// <summary>
		/// Matches a limit such as "500 kbps", giving speed 500 and unit "kbps".
		/// </summary>
		private static readonly Regex s_rxSpeed = new Regex(@"(?<speed>[0-9]+) (?<unit>[a-z]+)",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Same as s_rxSpeed but with a trailing packet-match list, e.g. "100 fps match bc,mc"
		/// gives speed 100, unit "fps" and packetMatches "bc,mc".
		/// </summary>
		private static readonly Regex s_rxIngressSpeed = new Regex(@"(?<speed>[0-9]+) (?<unit>[a-z]+) match (?<packetMatches>.+)",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		public override Status Execute()
		{
			IDictionary<SingleTaldeVikPortName, Port> allPorts = Exec(new GetPortDetails());
			// Keys are cast to TypedPortName to read the port type, so any other key type throws
			// InvalidCastException.
			Dictionary<SingleTaldeVikPortName, Port> ethPorts = allPorts.Where(kvp => ((TypedPortName) kvp.Key).Type == PortType.Ethernet).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			GoToContext("/config");
			var configuration = new Configuration();
			// The aggregate parent is searched among all ports, not only the Ethernet subset.
			List<PortConfiguration> portConfigurations = ethPorts.Select(kvp => new PortConfiguration(kvp.Key, string.Empty, string.Empty, null, null, GetAggregateParent(kvp.Value, allPorts.Values), false)).ToList();
			var ethernetPortStatuses = new Dictionary<SingleTaldeVikPortName, Dto.Eth.PortStatus>();
			try
			{
				IList<string> statusOutput = Exec("do show ports", "/config", "/config");
				foreach (PortConfiguration port in portConfigurations)
				{
					// The type is the fourth whitespace-separated column of the first listing line
					// starting with the port's qualified name, or empty if no line matches.
					port.Type = statusOutput
						.Where(line => line.StartsWith(port.PortName.QualifiedName, StringComparison.OrdinalIgnoreCase))
						.Select(line => Regex.Split(line, @"\s+")[3]).FirstOrDefault() ?? string.Empty;

					// The link state is the third column; First throws if the port has no line in
					// the listing.
					var isLinkUp = statusOutput
						.Where(line => line.StartsWith(port.PortName.QualifiedName, StringComparison.OrdinalIgnoreCase))
						.Select(line => Regex.Split(line, @"\s+")[2]).First() == "UP";

					ethernetPortStatuses.Add(port.PortName, new Dto.Eth.PortStatus {IsLinkUp = isLinkUp});
				}

				CheckCancellation();
				foreach (PortConfiguration port in portConfigurations)
				{
					// Enters the port's context; the "abort" at the end of the loop leaves it
					// again before the next port is entered.
					Exec($"port {port.PortName.QualifiedName}");

					var speedOut = Exec("show speed");
					// Speed is only taken when the output is exactly one line; otherwise it keeps
					// the empty value given when the configuration was built.
					if (speedOut.Count == 1)
					{
						port.Speed = speedOut[0];
					}


					// Single throws unless the command prints exactly one line, and the text is
					// lowercased before parsing.
					port.IngressLimit = ConvertToIngressSpeedLimit(Exec("show rate-limit").Single().ToLower());
					port.EgressLimit = ConvertToSpeedLimit(Exec("show traffic-shaping").Single().ToLower());
					port.IsEnabled = Exec("show enable").Single().ToLower() == "enabled";
					ExecNoOutput("abort");
				}

				CheckCancellation();
				configuration.Ports = portConfigurations;

				return new Status
				{
					Configuration = configuration,
					PortStatuses = ethernetPortStatuses
				};
			}
			finally
			{
				while (Session.CurrentContext.Path != "/") Exec(new AbortContext(ignoreEndContext: false));
			}
		}

		/// <summary>
		/// Returns null for an aggregate port itself; otherwise returns the name of the first
		/// aggregate listing this port among its components, or null if none does.
		/// </summary>
		private SingleTaldeVikPortName GetAggregateParent(Port port, IEnumerable<Port> allPorts)
		{
			if (port is AggregatePort)
				return null;

			return allPorts.OfType<AggregatePort>()
				.Where(aggregatePort => aggregatePort.ComponentPorts.Any(cp => Equals(cp.Name, port.Name)))
				.Select(p => p.Name).FirstOrDefault();
		}


		/// <summary>
		/// A value starting with "max" means no limit and yields null, as do text that doesn't
		/// match and an unknown unit. For example, "20 mbps" gives Speed 20 with MegaBitsPerSecond.
		/// uint.Parse throws OverflowException above 4294967295.
		/// </summary>
		private PortSpeedLimit ConvertToSpeedLimit(string limit)
		{
			if (limit.StartsWith("max")) return null;
			Match matches = s_rxSpeed.Match(limit);
			if (!matches.Success) return null;
			switch (matches.Groups["unit"].Value.ToLower())
			{
				case "fps":
					return new PortSpeedLimit {Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.FramesPerSecond};
				case "kbps":
					return new PortSpeedLimit {Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.KiloBitsPerSecond};
				case "mbps":
					return new PortSpeedLimit { Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.MegaBitsPerSecond };
				case "gbps":
					return new PortSpeedLimit { Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.GigaBitsPerSecond };
				default:
					return null;
			}
		}

		/// <summary>
		/// Parsed like ConvertToSpeedLimit, but the match list is folded into flags. The result
		/// starts from All and ORs in each recognised token, ignoring unknown ones. Tokens are
		/// compared exactly as split on commas, without trimming.
		/// </summary>
		private IngressPortSpeedLimit ConvertToIngressSpeedLimit(string limit)
		{
			if (limit.StartsWith("max")) return null;
			Match matches = s_rxIngressSpeed.Match(limit);
			if (!matches.Success) return null;

			IngressPacketMatch packetMatch = IngressPacketMatch.All;
			string[] matchesArray = matches.Groups["packetMatches"].Value.Split(',');
			foreach(string match in matchesArray)
				switch (match.ToLower())
				{
                        case "all":
							packetMatch |= IngressPacketMatch.All;
							break;
                        case "bc":
							packetMatch |= IngressPacketMatch.Broadcast;
							break;
                        case "mc":
							packetMatch |= IngressPacketMatch.Multicast;
							break;
                        case "u-uni":
							packetMatch |= IngressPacketMatch.UnknownUnicast;
							break;
				}

			switch (matches.Groups["unit"].Value.ToLower())
			{
				case "fps":
					return new IngressPortSpeedLimit { Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.FramesPerSecond, PacketMatch = packetMatch };
				case "kbps":
					return new IngressPortSpeedLimit { Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.KiloBitsPerSecond, PacketMatch = packetMatch };
				case "mbps":
					return new IngressPortSpeedLimit { Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.MegaBitsPerSecond, PacketMatch = packetMatch };
				case "gbps":
					return new IngressPortSpeedLimit { Speed = uint.Parse(matches.Groups["speed"].Value), Unit = PortSpeedLimitUnit.GigaBitsPerSecond, PacketMatch = packetMatch };
				default:
					return null;
			}
		}
	}
}
