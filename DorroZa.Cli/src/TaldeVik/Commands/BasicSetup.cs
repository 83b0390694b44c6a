/*
 * Applies a basic device setup through nested CLI contexts. From the root it enters config and, if
 * OldAddress differs from NewAddress, replaces the address on the matching interface. It then sets
 * hostname and location under system, sets the default gateway under ip, and sends end. The
 * interface is found by parsing show iface output into per-interface address lists. On any
 * failure, contexts are aborted back to the root before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
	public class BasicSetup : Command
	{
		private static readonly CidrAddress s_linkLocalNetwork = new CidrAddress(IPAddress.Parse("169.254.0.0"), 16);

		/// <summary>
		/// Matches the first row of an interface block: name, status word and first address token.
		/// </summary>
		private static readonly Regex s_interfaceNameStartLine = new Regex(@"^(?<interfacename>[a-z0-9]+)\s+(?<status>[a-z]+)\s+(?<address>[^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Matches an indented continuation row holding one more address of the current interface.
		/// </summary>
		private static readonly Regex s_interfaceNextAddressLine = new Regex(@"^\s+(?<address>[^\s]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

		public BasicSetup(CidrAddress oldAddress, CidrAddress newAddress, string newHostname, string newLocation, IPAddress newGateway)
		{
			OldAddress = oldAddress;
			NewAddress = newAddress;
			NewHostname = newHostname;
			NewLocation = newLocation;
			NewGateway = newGateway;
		}

		public CidrAddress OldAddress { get; }
		public CidrAddress NewAddress { get; }
		public string NewHostname { get; }
		public string NewLocation { get; }
		public IPAddress NewGateway { get; }

		public override void Execute()
		{
			ContextMustBe("/");

			// go to config
			Exec("config", null, "/config");

			try
			{
				if (OldAddress.Equals(NewAddress) == false)
				{
					// derrive interface name from OldAddress
					var iface = FigureoutInterfaceToModify();

					// go to iface
					Exec($"iface {iface.Name}", null, $"/config/iface-{iface.Name}");

					// eventually remove the old address
					if (s_linkLocalNetwork.Includes(OldAddress.IpAddress) == false)
					{
						Exec($"no inet static {OldAddress}", null, null);
					}

					// inet static 192.168.1.1/24
					Exec($"inet static {NewAddress}", null, null);

					// Leaves the interface and config contexts, so config is entered again below
					// for the system and ip steps.
					EndContext();
					EndContext();

					Exec("config", null, "/config");
				}

				// go to system
				Exec("system", null, "/config/system");

				// hostname foobar
				Exec(string.IsNullOrEmpty(NewHostname) ? "no hostname" : $"hostname {SingleLine(NewHostname) ?? ""}", null, null);
				// location "foobar street"
				Exec(string.IsNullOrEmpty(NewLocation) ? "no location" : $"location \"{SingleLine(NewLocation) ?? ""}\"", null, null);

				EndContext(); // system

				Exec("ip", null, "/config/ip");
				// default-gateway 192.168.1.1
				Exec(NewGateway == null ? "no default-gateway" : $"default-gateway {NewGateway}", null, null);

				EndContext(); // ip

				// end
				Session.SendCommand("end");
			}
			catch (System.Exception)
			{
				// Aborts contexts one at a time until the root is reached, so the next command
				// starts from the root.
				while (Session.CurrentContext.Path != "/")
				{
					AbortContext(ignoreEndContext: false);
				}

				throw;
			}
		}

		private static string SingleLine(string value)
		{
			// Removes CR and LF so the value stays on one command line; null stays null.
			return value?.Replace("\r", "").Replace("\n", "");
		}

		private InterfaceInfo FigureoutInterfaceToModify()
		{
			var ifaces = GetInterfaces().ToArray();

			if (s_linkLocalNetwork.Includes(OldAddress.IpAddress))
			{
				var l_matching = ifaces.Where(i => i.HasLinkLocalAddress).ToList();
				if (l_matching.Count == 0)
				{
					throw new System.Exception("No interface on device found with a link local address.");
				}

				if (l_matching.Count > 1)
				{
					throw new System.Exception("Multiple interfaces on device found with link local address.");
				}

				return l_matching.Single();
			}
			else
			{
				// Exactly one interface must hold OldAddress; none or several raise an exception.
				var matching = ifaces.Where(i => i.Addresses.Any(a => Equals(a, OldAddress))).ToList();
				if (matching.Count == 0)
				{
					throw new System.Exception($"No interface on device found with address {OldAddress}");
				}

				if (matching.Count > 1)
				{
					throw new System.Exception($"Multiple interfaces on device found with address {OldAddress}");
				}

				return matching.Single();
			}
		}

		private IEnumerable<InterfaceInfo> GetInterfaces()
		{
			var output = Exec("show iface", null, null);
			if (OsVersion.Fullfills(DorroZa.Common.Version.Version51))
			{
				// From version 5.1 the table follows the leading blank lines and one header row;
				// older versions bracket it between dashed separator lines.
				output = output.SkipWhile(l => l == "").Skip(1).ToList();
			}
			else
			{
				output = output.SkipWhile(line => !line.StartsWith("------")).Skip(1).TakeWhile(line => !line.StartsWith("-----")).ToList();
			}

			InterfaceInfo currentIface = null;

			foreach (var line in output)
			{
				var match = s_interfaceNameStartLine.Match(line);
				if (match.Success)
				{
					// A new start row closes the previous interface, which is yielded first; rows
					// before any start row are ignored.
					if (currentIface != null)
					{
						yield return currentIface;
					}

					currentIface = new InterfaceInfo(match.Groups["interfacename"].Value);
				}

				if (currentIface != null)
				{
					// Reuses a start row's match so its first address is processed too.
					match = match.Success ? match : s_interfaceNextAddressLine.Match(line);
					if (match.Success)
					{
						var l = match.Groups["address"].Value.ToLower();
						switch (l)
						{
							// disabled and dhcp add nothing, link-local only sets the flag, and
							// other tokens are added only if they parse as CIDR addresses.
							case "disabled":
								break;
							case "dhcp":
								break;
							case "link-local":
								currentIface.HasLinkLocalAddress = true;
								break;
							default:
								if (CidrAddress.TryParse(match.Groups["address"].Value, out var a))
								{
									currentIface.Addresses.Add(a);
								}

								break;
						}
					}
				}
			}

			if (currentIface != null)
			{
				yield return currentIface;
			}
		}

		private class InterfaceInfo
		{
			public InterfaceInfo(string name)
			{
				Name = name;
				Addresses = new List<CidrAddress>();
			}

			public string Name { get; }
			public bool HasLinkLocalAddress { get; set; }
			public IList<CidrAddress> Addresses { get; }
		}
	}
}
